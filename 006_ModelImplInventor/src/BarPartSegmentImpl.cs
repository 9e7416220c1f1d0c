using Model.Impl;
using Model.Impl.Inventor.PlatformObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVATEC.Access;
using BRAVATEC.Diagnostics;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model;
using PRIBEREN.NetMath;
using Inventor;

using IDefinition = PRIBEREN.Model.Definitions.IBarPartDefinition;
using IDefinitionConst = PRIBEREN.Model.Definitions.IBarPartDefinitionConst;
using IDefinitionConstReference = PRIBEREN.Model.Definitions.IBarPartDefinitionConstReference;
using System.Windows;

namespace Model.Impl.Inventor
{
    /// <summary>
    /// Базовый класс сегментов профиля
    /// </summary>
    internal abstract class BarPartSegmentImpl : InstanceImpl, IBarPartSegment
    {
        /// <summary>Имя параметра для свойства StartAdditionalLen</summary>
        internal const string StartAdditionalLenName = "StartAdditionalLen";
        /// <summary>Имя параметра для свойства EndAdditionalLen</summary>
        internal const string EndAdditionalLenName = "EndAdditionalLen";
        /// <summary>Имя параметра для свойства BaseLength</summary>
        internal const string BaseLengthName = "Length";

        #region Свойства, выполняющие доступ к документу и инвенторовским deprecated-объектам

        #region Общие

        private readonly DocPropertyStr _ProfileItemNumber;
        private readonly IGenData _GenDataOcc;

        private ModelParameterMM _StartAdditionalLen = new ModelParameterMM(StartAdditionalLenName, false);
        private ModelParameterMM _EndAdditionalLen = new ModelParameterMM(EndAdditionalLenName, false);
        private ModelParameterMM _CutLength = new ModelParameterMM("CutLength", true);
        private ModelParameterMM _BaseLength = new ModelParameterMM(BaseLengthName, false);

        /// <summary>
        /// Конструктор базового класса сегментов профиля
        /// </summary>
        /// <param name="partDefReference">определение сегмента</param>
        /// <param name="occurence">nal-вхождение сегмента</param>
        /// <param name="parent">Родительский для сегмента сущности, которая хранит его</param>
        /// <param name="isNewlyCreated">True - созданный вход, false - существующий вход</param>
        protected BarPartSegmentImpl(IDefinitionConstReference partDefReference, InvOccurence occurence, IGroup parent, bool isNewlyCreated)
            : base(partDefReference.PartDefinition, occurence, parent)
        {
            // Generic data must be read before the Id and definition are set, because both are
            // saved to it and loaded from it.
            _GenDataOcc = OccGenData(true);
            _ProfileItemNumber = new DocPropertyStr("ProfileItemNumber", InvOccurence.NativeDefinition);
            _StartAdditionalLen.Init(InvOccurence.NativeDefinition);
            _EndAdditionalLen.Init(InvOccurence.NativeDefinition);
            _CutLength.Init(InvOccurence.NativeDefinition);
            _BaseLength.Init(InvOccurence.NativeDefinition);

            // A new segment gets a fresh Id and the full definition setter, which writes the
            // definition id, sector, definition and item number into the document. An existing
            // segment only reads its stored Id.
            if (isNewlyCreated)
            {
                this.Id              = new BarSegmentID();
                this.DefinitionOccurence = partDefReference;
            }
            else
            {
                _DefinitionOccurence = partDefReference;
                _Id = BarSegmentID.Get(_GenDataOcc);
            }
            // The segment starts with its bar's route as its geometry until a split or merge
            // assigns its own axis.
            _Axis = Bar.Route;
        }

        /// <summary>
        /// Геометрия
        /// </summary>
        private Axis _Axis;

        /// <summary>
        /// Вариант
        /// </summary>
        public IDefinition Definition
        {
            get => base.Definition as IDefinition;
            private set => base.Definition = value;
        }

        IPartDefinition IPart.Definition => base.Definition as IPartDefinition;

        /// <summary>
        /// Бар к которому прикреплен сегмент
        /// </summary>
        public IBar Bar => (this.Parent as IBar) ?? ((this.Parent.Parent as IBar));//инвариант - секция вложена в бар, либо отсутствует

        /// <summary>
        /// Цепь сегментов бара, в которую входит сегмент
        /// </summary>
        public IBarPartChain Chain => this.Bar?.GetChainOf(this);

        /// <summary>
        /// Ориентация сегмента
        /// </summary>
        public GlassAlignment Alignment => Bar.GetChainOf(this).Alignment;

        /// <summary>
        /// Идентификатор сегмента в конструкции
        /// </summary>
        private BarSegmentID _Id;

        public bool IsNeighbour(IPanel panel)
        {
            return Route.HasConnectionTo(panel.Surface, this.Alignment);
        }

        /// <summary>
        /// Идентификатор сегмента
        /// </summary>
        public BarSegmentID Id
        {
            get
            {
                // A missing Id is created on first read and saved through the setter, so reading
                // Id can write to the document.
                if (_Id == null)
                    Id = new BarSegmentID();
                return _Id;
            }
            set {
                // A null value is ignored, so the Id can never be cleared through this setter.
                if (value != null) {
                    _Id = value;
                    _Id.Save(_GenDataOcc);
                }
            }
        }

        /// <summary>
        /// Геометрия сегмента
        /// </summary>
        public virtual Axis Route
        {
            get { return _Axis; }
            internal set { _Axis = value; }
        }

        /// <summary>
        /// Длина, добавляемая к геометрической длине сегмента со стороны начала оси, чтобы его тело захватывало угол соседа
        /// </summary>
        /// <remarks>
        /// Базовое значение - 0, при вращении соединителей и особенно при смене соединителя на непересекающийся она может измениться.
        /// Свойство перестанет работать, когда реализуется резка Simple-типа
        /// </remarks>
        public virtual Millimeter StartAdditionalLen
        {
            get { return _StartAdditionalLen.Value; }
            set
            {
                // The value is only ever increased, except that Millimeter.Null resets it; a
                // smaller non-Null value is ignored.
                if (value > _StartAdditionalLen.Value || value == Millimeter.Null)
                    _StartAdditionalLen.Value = value;
            }
        }
        /// <summary>
        /// Длина, добавляемая к геометрической длине сегмента со стороны конца оси, чтобы его тело захватывало угол соседа
        /// </summary>
        /// <remarks>
        /// Базовое значение - 0, при вращении соединителей и особенно при смене соединителя на непересекающийся она может измениться.
        /// Свойство перестанет работать, когда реализуется резка Simple-типа
        /// </remarks>
        public virtual Millimeter EndAdditionalLen
        {
            get { return _EndAdditionalLen.Value; }
            set
            {
                // The same rule applies as at the start: the value only grows unless it is reset
                // with Millimeter.Null.
                if (value > _EndAdditionalLen.Value || value == Millimeter.Null)
                    _EndAdditionalLen.Value = value;
            }
        }

        /// <summary>
        /// Длина сегмента после всех врезок
        /// </summary>
        public Millimeter CutLength
        {
            get { return _CutLength.Value; }
            set { _CutLength.Value = value; }
        }

        /// <summary>
        /// Длина сегмента до врезок
        /// </summary>
        public virtual Millimeter BaseLength
        {
            get { return _BaseLength.Value; }
            protected set { _BaseLength.Value = value; }
        }

        /// <summary>
        /// Артикул профиля
        /// </summary>
        private string ProfileItemNumber
        {
            set
            {
                _ProfileItemNumber.Value = value;
            }
        }

        /// <summary>
        /// Вариант-потомок определение сегмента.
        /// Этот вариант может отличаться от варианта определения только видимостями, которые в варианте с данным id недоступны
        /// </summary>
        public BarPartDefinitionOccurenceID DefinitionOccurenceId
        {
            get => GetDefinitionID(_GenDataOcc);
            set => _GenDataOcc.Set("DefinitionOccurenceId", value.Value);
        }
        /// <summary>
        /// Определние сегмента
        /// </summary>
        private IDefinitionConstReference _DefinitionOccurence;
        /// <summary>
        /// Вариант-потомок определения сегмента.
        /// Этот вариант может отличаться от варианта определения только видимостями, которые в варианте с данным id недоступны
        /// </summary>
        public IDefinitionConstReference DefinitionOccurence
        {
            get => _DefinitionOccurence;
            set
            {
                _DefinitionOccurence = value;
                // Setting null keeps the old stored id, sector, definition and item number; only
                // the reference field is cleared.
                if (_DefinitionOccurence != null)
                {
                    this.DefinitionOccurenceId = _DefinitionOccurence.Id;
                    this.Sector = _DefinitionOccurence.PanelSide;
                    this.Definition = _DefinitionOccurence.PartDefinition;
                    this.RefreshItemNumber();
                }
            }
        }

        /// <summary>
        /// Обновить атрибут ItemNumber по свойствам сегмента
        /// </summary>
        public void RefreshItemNumber()
        {
            ProfileItemNumber = Definition.ItemNumber.Value;
        }

        /// <summary>
        /// Идентификатор варианта определения сегмента
        /// </summary>
        internal static BarPartDefinitionOccurenceID GetDefinitionID(ComponentOccurrence occurrence)
        {
            return GetDefinitionID(InvOccurence.GetGenData(occurrence, true));
        }
        /// <summary>
        /// Идентификатор варианта определения сегмента
        /// </summary>
        private static BarPartDefinitionOccurenceID GetDefinitionID(IGenData gen)
        {
            // A segment with no stored id yields an id built from Guid.Empty.
            return new BarPartDefinitionOccurenceID(gen.Get<Guid>("DefinitionOccurenceId", Guid.Empty));
        }
        /// <summary>
        /// Отображаемое имя
        /// </summary>
        public override string CreateDisplayName()
        {
            if (Parent == null) return null;

            if (this.DefinitionOccurence == null || Bar == null)
                return null;
            GlassAlignment alignment = this.DefinitionOccurence.Alignment;
            string alignmentStr = null;

            // The alignment suffix appears only for porch beams, and never for Select or Middle
            // alignment.
            if (Bar.Definition.Type == BarDefinitionType.Porch_Beam && alignment != GlassAlignment.Select && alignment != GlassAlignment.Middle)
                alignmentStr = " - " + ModelObjectFactory.GetDisplayName(alignment);

            string name = Definition.Name + alignmentStr;
            IBarPartChain chain = Bar.GetChainOf(this);
            // The 1-based position in the chain is added only when the chain holds more than one
            // segment; for example, the second of three becomes "Name [2]".
            if (chain != null && chain.Size > 1) //добавка индекса в цепь
                name += " [" + (chain.Segments.IndexOf(this) + 1).ToString() + "]";
            return name;
        }


        public Matrix2D GetLocalTransformation()
        {
            var reference = Bar.Definition.GetVariablePartRef(this.DefinitionOccurenceId);  //Номер для depAz исключен из вхождения
            return Bar.Definition.GetOccurenceTransformation(reference, Bar.Parent.FrameFaceSide, Bar.PanelThickness, Bar.Route.SurfaceAngle);
        }

        public MaterialRegions GetNotchContours()
        {
            // The definition's contours are copied before they are transformed, so the shared
            // definition stays unchanged; null is returned when the definition has no contours.
            MaterialRegions contours = Definition.NotchContours?.Copy();//положительная часть контуров, трансформированая относительно глобальных координат в местные координаты
            if (contours != null)
            {
                var trans = GetLocalTransformation();
                foreach (var contour in contours)
                    contour.Transform(trans);
            }
            return contours;
        }

        public MaterialRegions GetNotchContours(List<bool> contoursActivities)
        {
            MaterialRegions contours = new MaterialRegions();
            if (Definition.NotchContours == null) return contours;
            var trans = GetLocalTransformation();
            int i = 0;
            foreach (var contour in Definition.NotchContours)
            {
                // Contours beyond the end of the activity list count as active. For example, with
                // 3 contours and a list of [false], contours 2 and 3 are kept.
                if (i >= contoursActivities.Count || contoursActivities[i])
                {
                    MaterialRegion copy = contour.Copy();
                    copy.Transform(trans);
                    contours.Add(copy);
                }
                i++;
            }
            return contours;
        }

        public abstract void SetCut(PartCutParams CutParams, BarID borderBarId);

        public abstract void SetNotch(Millimeter axisOffset, IBar latchBar, List<NotchContourData> contours);

        public abstract PartCutParams GetCutParams(BarID borderId);

        public abstract void SetCutPlane(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset);

        public abstract ICollection<IMachining> GetMachinings();

        public abstract ICollection<T> GetMachinings<T>() where T : IMachining;
        public abstract T GetMachining<T>(ObjectID partnerID) where T : class, IMachining;

        public abstract ICollection<IMachining> GetMachiningsAt(AxisPointType vertex, bool firstOnly = true);

        public abstract void SetMachining(IMachining machining);

        public abstract void RemoveMachining(IMachining machining);
        public abstract void RemoveMachinings(ObjectID borderId);
        public abstract void RemoveMachinings<T>(ObjectID borderId) where T : IMachining;

        /// <summary>
        /// Сделать резку других сегментов в тоже местоположение сегмента устаревшей
        /// </summary>
        /// <param name="borderId">ID сегмента-резца</param>
        public abstract void InvalidateCut(BarID borderId);

        /// <summary>
        /// Проверить, вырезан ли сегмент данным сегментом-резцом
        /// </summary>
        /// <param name="borderId">ID сегмента-резца</param>
        public abstract bool HasCut(BarID borderId);
        public abstract void SetLatch(Bar.ChainLatchParameters latchParameters, IBar notchBar);

        public abstract void UpdateDefinition(IDefinitionConstReference variant, bool deleteBody);

        public abstract PanelSide Sector { get; internal set; }

        public abstract bool IsBodyGenerated { get; }
        #endregion
        #endregion

        #region Резка
        #region Статические Функции
        /// <summary>
        /// Слить секции barPart1 и barPart2 сливаются в одну.
        /// При этом новая секция будет прикреплена к бару секций barPart1 и barPart2, а сами они (barPart1, barPart2) будут удалены.
        /// </summary>
        /// <param name="source">барчасть из которой будет браться ось и резка на оси</param>
        /// <param name="target">барчасть которую объединяют barPart2. При слиянии от barPart2 останутся атрибуты и врезки на конце</param>
        internal static void MergeParts(IBarPartSegment source, IBarPartSegment target)
        {
            // Merging is allowed only between segments of the same bar, since the merged segment
            // stays on that bar and the source is removed from it.
            if (source.Bar != target.Bar)
                throw new ArgumentException("parts belong to different bars");

            // The shared vertex is named from the source's side: if the target connects at the
            // source's Start, the shared end is taken as End, and the other way round.
            var sharedVertexType = source.Route.GetConnectionVertexType(target.Route) == AxisPointType.Start ? AxisPointType.End : AxisPointType.Start;//общая вершина
            var mergedAxis = MergeAxes(source.Route, target.Route);
            // The target's machinings at the shared vertex are collected before the route changes,
            // because that end disappears once the two axes are joined.
            var oldSharedMachinings = target.GetMachiningsAt(sharedVertexType, firstOnly: false);//обработки общуюю на удаляемом конце
            var newSharedMachinings = source.GetMachiningsAt(sharedVertexType, firstOnly: false); //обработки которые появятся на общуюю конце после объединения
            //добавление резки на концах
            var machiningsOnMiddle = source.GetMachiningsAt(AxisPointType.Middle, firstOnly: false); //обработки которые появятся в центре сегмента после объединения
            // Middle machinings of the source are added to the list moved at the shared vertex, so
            // the merged segment keeps the cuts of both originals; either list may be null.
            if (newSharedMachinings == null)
                newSharedMachinings = machiningsOnMiddle;
            else if (machiningsOnMiddle != null)
                foreach (IMachining middleMach in machiningsOnMiddle)
                    newSharedMachinings.Add(middleMach); //Объединенный сегмент будет иметь резку которую имели оба исходных

            //изменение длины и резки
            ((BarPartSegmentImpl)target).Route = mergedAxis;
            // The old machinings at the joined end are removed first and the source's are moved in
            // after, so the target never holds both sets for the same end.
            if (oldSharedMachinings != null)
                foreach (IMachining mach in oldSharedMachinings)
                    target.RemoveMachining(mach);
            if (newSharedMachinings != null)
                BarPartSegmentImpl.MoveMachinings(source, target, newSharedMachinings);
            //удаление сегмента
            source.Bar.Remove(source);
        }

        /// <summary>
        /// Расчитать длину сегмента после объединения сегментов
        /// </summary>
        /// <param name="first">Первый сегмент для объединения</param>
        /// <param name="second">Второй сегмент для объединения</param>
        /// <returns>ось объединения ориентированная по основанию плоскости стёкол</returns>
        internal static Axis MergeAxes(Axis first, Axis second)
        {
            Func<ISurfaces, ISurfaces, ISurfaces> MergeSurfaces = (surfaces1, surfaces2) =>
                {
                    // If neither side has surfaces, the merged side stays null instead of becoming
                    // an empty list.
                    if (surfaces1 == null && surfaces2 == null)
                        return null;

                    // The first normal comes from the first list that is not null, and surfaces
                    // present in both lists are added once.
                    var Merged = new SurfaceList(surfaces1 == null ? surfaces2.FirstNormal : surfaces1.FirstNormal);

                    if (surfaces1 != null)
                    {
                        foreach (var surface in surfaces1)
                        {
                            if (!Merged.Contains(surface))
                                Merged.Add(surface);
                        }
                    }

                    if (surfaces2 != null)
                    {
                        foreach (var surface in surfaces2)
                        {
                            if (!Merged.Contains(surface))
                                Merged.Add(surface);
                        }
                    }

                    return Merged;
                };

            // When the second axis joins at the first axis's Start, the merged axis runs from
            // second.Start to first.End; otherwise it runs from first.Start to second.End. The
            // normal is always taken from second.
            bool isConnected = first.GetConnectionVertexType(second) == AxisPointType.Start;

            ISurfaces leftTools = MergeSurfaces(first.LeftSurfaces, second.LeftSurfaces);
            ISurfaces rightTools = MergeSurfaces(first.RightSurfaces, second.RightSurfaces);

            if (!isConnected)
            {
                return new Axis(first.Start, second.End, second.Normal, leftTools, rightTools);
            }

            return new Axis(second.Start, first.End, second.Normal, leftTools, rightTools);
        }

        /// <summary>
        /// Разделить сегмент профиля на два сегмента
        /// </summary>
        /// <param name="part">Сегмент для разъединения</param>
        /// <param name="position">Расстояние от начала "делимого" сегмента</param>
        /// <returns>Новый сегмент профиля, добавленный к секции делимого сегмента и следующий за ним</returns>
        internal static IBarPartSegment SplitPart(IBarPartSegment part, Millimeter position)
        {

            //Разделить оси детали
            Tuple<Axis, Axis> axes = SplitAxis(part.Route, position);

            // End and middle machinings are read before the route is shortened, because afterwards
            // they would be looked up on the shorter axis.
            var oldEndMachinings = part.GetMachiningsAt(AxisPointType.End, firstOnly: false);
            var centerMachining = part.GetMachiningsAt(AxisPointType.Middle, firstOnly: false);

            ((BarPartSegmentImpl)part).Route = axes.Item1;//Base.Length меняется в сеттере

            //Создать новую деталь
            IBarPartSegment newSegment = ModelObjectFactory.CreatePart(part.DefinitionOccurence, part.Bar as BarImpl);
            ((BarPartSegmentImpl)newSegment).Route = axes.Item2;

            //Создать резку
            if (oldEndMachinings != null)
                BarPartSegmentImpl.MoveMachinings(part, newSegment, oldEndMachinings); //резка на конце "делимого" сегмента переходит к новому сегменту
            if (centerMachining != null)
            {
                // 100 mm is the greatest distance at which a partner's connection vertex still
                // counts as lying on a segment's axis.
                const double errorValue = 100d; //мм, граница нахождения точки на оси сегмента
                Millimeter maxError = new PRIBEREN.Model.Data.Units.Millimeter(errorValue);

                var partAxisLine = part.Route.AsLineSegment();
                var newSegmentAxisLine = newSegment.Route.AsLineSegment();
                foreach (IMachining mach in centerMachining)//для резки находящейся в центре "делимого" сегмента
                {
                    // Only machinings whose partner is a bar are moved or removed; all other
                    // middle machinings stay on the split segment.
                    BarID desiredBarId = mach.PartnerObjectId as BarID;
                    if (desiredBarId != null)
                    {
                        var vertex = part.Bar.Parent.GetBar(desiredBarId).Route.GetConnectionVertex(part.Bar.Route); //узловая точка, с которой будет происходить резка

                        // DistanceToLineSegment works in centimetres, so the result is converted
                        // to millimetres before it is compared with the 100 mm limit.
                        PRIBEREN.Model.Data.Units.Millimeter vertexDistToPartAxis = PRIBEREN.Model.Data.Units.Centimeter.ToMillimeter(partAxisLine.DistanceToLineSegment(vertex));
                        PRIBEREN.Model.Data.Units.Millimeter vertexDistToNewSegmentAxis = PRIBEREN.Model.Data.Units.Centimeter.ToMillimeter(newSegmentAxisLine.DistanceToLineSegment(vertex));
                        // Both checks run on their own: a vertex within 100 mm of both halves
                        // gives the machining to the new segment and also keeps it on the old one.
                        if (vertexDistToNewSegmentAxis <= maxError)//резка должна перейти к новому сегменту
                            newSegment.SetMachining(mach);
                        if (vertexDistToPartAxis > maxError)//резка должна остаться у "делимого" сегмента
                            part.RemoveMachining(mach);
                    }
                }
            }

            return newSegment;
        }

        /// <summary>
        /// Разделить ось на две относительно точки, указанной в миллиметрах
        /// </summary>
        /// <param name="axis">Ось для разделения</param>
        /// <param name="position">Дистанция от начала до точки разделения</param>
        /// <returns>ось от начала до точки разделения (firstScaled) и ось от точки разделения до конца.
        ///  Вторая ось равна null, если позиция точки разделения не меньше длины axis</returns>
        internal static Tuple<Axis, Axis> SplitAxis(Axis axis, Millimeter position)
        {
            Millimeter axisCutLen = Centimeter.ToMillimeter(axis.Length);
            double deltaTolerance = 0.000001; //укорачивание оси из-за округления не должно превышать одну миллионную миллиметра
            // The split is skipped when position is past the axis length or within 0.000001 mm of
            // it; the result is then an unchanged copy of the axis paired with null, so callers
            // must handle a null second axis.
            if (position > axisCutLen || position.UnsignedDifference(axisCutLen).Value < deltaTolerance)
                return Tuple.Create(new Axis(axis.Start, axis.End, axis.Normal, axis.LeftSurfaces, axis.RightSurfaces), (Axis)null);//нет смысла разделять, если фактическое расстояние равняется длине делимой оси 

            // Position is in millimetres but axis coordinates are in centimetres, so it is
            // converted before scaling the direction; for example, 250 mm moves the split point 25
            // cm from Start.
            var offset = axis.Direction.AsVector() * position.ToCentimeter().Value;
            var end = axis.End;
            var middle = axis.Start.Moved(offset);
            //resize first
            var line = new LineSegment3D(axis.Start, middle);//линия выбранной оси от Start до centor
            // Each half keeps only the neighbouring surfaces found along its own line, so tools
            // touching just one half are not carried over to the other.
            var firstScaled = new Axis(axis.Start, middle, axis.Normal,
                                       Helper.FindNeighbours(axis.LeftSurfaces, line),
                                       Helper.FindNeighbours(axis.RightSurfaces, line));
            //create second
            line = new LineSegment3D(middle, end);//линия выбранной оси от centor до End
            var second = new Axis(middle, end, axis.Normal,
                                  Helper.FindNeighbours(axis.LeftSurfaces, line),
                                  Helper.FindNeighbours(axis.RightSurfaces, line));

            return Tuple.Create(firstScaled, second);
        }

        /// <summary>
        /// Перенести набор резки с одной детали на другую
        /// </summary>
        /// <param name="from">Деталь, с которой переносится резка</param>
        /// <param name="to">Деталь, к которой переносится резка</param>
        /// <param name="machinings">Резка, которая переносится</param>
        /// <exception cref="System.Exception">Секция не задана у сегмента</exception>
        internal static void MoveMachinings(IBarPartSegment from, IBarPartSegment to, ICollection<IMachining> machinings)
        {
            if (from?.Bar?.Parent == null)
                throw new Exception("from without Element");

            // Each machining is set on the target before it is removed from the source.
            foreach (IMachining mach in machinings)
            {
                to.SetMachining(mach);
                from.RemoveMachining(mach);
            }
        }
        #endregion

        #endregion
    }
}

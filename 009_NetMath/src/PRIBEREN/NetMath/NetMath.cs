namespace PRIBEREN.NetMath
{
    /// <summary>
    /// 有界な図形の境界ボックスに指定された境界ボックスを含めます。
    /// </summary>
    public interface IBounded2D
    {
        /// <summary>
        /// 有界な図形の境界ボックスに指定された境界ボックスを含めます。
        /// </summary>
        /// <param name="bbox">	有界な図形の境界ボックスに含めるBBox2Dオブジェクト</param>
        /// <returns>結果の境界ボックス</returns>
        BBox2D ExtendBBox(BBox2D bbox);
    }

    /// <summary>
    /// 2次元の線分を定義します。
    /// </summary>
    public interface ISegment2D : IBounded2D
    {
        /// <summary>
        /// 線分の始点を取得します。
        /// </summary>
        Point2D StartPoint { get; }
        /// <summary>
        /// 線分の終点を取得します。
        /// </summary>
        Point2D EndPoint { get; }
        /// <summary>
        /// 線分の始点と終点を入れ替えます。
        /// </summary>
        void SwapDirection();
        /// <summary>
        /// 線分のコピーを作成します。
        /// </summary>
        /// <returns>線分のコピー</returns>
        ISegment2D Copy();
        /// <summary>
        /// 線分を行列に従って変形します。
        /// </summary>
        /// <param name="matrix">変形に使用する行列</param>
        void Transform(Matrix2D matrix);
        /// <summary>
        /// 線分を指定方向に移動させます。
        /// </summary>
        /// <param name="vectror">移動方向と距離を定義するベクトル</param>
        void Move(Vector2D vectror);
        /// <summary>
        /// 線分に点が含まれているかを判定します。
        /// </summary>
        /// <param name="point">含まれているかどうかが調べられる点</param>
        /// <param name="tolerance">許容誤差</param>
        /// <returns>線分に点が含まれているならtrue、そうでないならfalse</returns>
        bool Contains(Point2D point, double tolerance);
        /// <summary>
        /// 線分に点が含まれているかを判定します。
        /// </summary>
        /// <param name="point">含まれているかどうかが調べられる点</param>
        /// <returns>線分に点が含まれているならtrue、そうでないならfalse</returns>
        bool Contains(Point2D point);
    }

    /// <summary>
    /// 3次元の線分を定義します。
    /// </summary>
    public interface ISegment3D
    {
        /// <summary>
        /// 線分の始点を取得します。
        /// </summary>
        Point3D StartPoint { get; }
        /// <summary>
        /// 線分の終点を取得します。
        /// </summary>
        Point3D EndPoint { get; }
        /// <summary>
        /// 線分の方向を取得します。
        /// </summary>
        UnitVector3D Direction { get; }
        /// <summary>
        /// 線分の始点と終点を入れ替えます。
        /// </summary>
        void SwapDirection();
        /// <summary>
        /// 線分のコピーを作成します。
        /// </summary>
        /// <returns>線分のコピー</returns>
        ISegment3D Copy();
        /// <summary>
        /// 線分を行列に従って変形します。
        /// </summary>
        /// <param name="matrix">変形に使用する行列</param>
        void Transform(Matrix3D matrix);
        /// <summary>
        /// 線分を指定方向に移動させます。
        /// </summary>
        /// <param name="direction">移動方向と距離を定義するベクトル</param>
        void Move(Vector3D direction);
        /// <summary>
        /// 線分に点が含まれているかを判定します。
        /// </summary>
        /// <param name="point">含まれているかどうかが調べられる点</param>
        /// <param name="tolerance">許容誤差</param>
        /// <returns> 線分に点が含まれているならtrue、そうでないならfalse</returns>
        bool Contains(Point3D point, double tolerance);
        /// <summary>
        /// 線分に点が含まれているかを判定します。
        /// </summary>
        /// <param name="point">含まれているかどうかが調べられる点</param>
        /// <returns>線分に点が含まれているならtrue、そうでないならfalse</returns>
        bool Contains(Point3D point);
        /// <summary>
        /// 線分が、他の線分と同じであるかを判定します。
        /// </summary>
        /// <param name="other">同じ位置、方向を持っているかどうかが調べられる線分</param>
        /// <param name="tolerance">許容誤差</param>
        /// <returns>同じ位置、方向を持っているならtrue、そうでないならfalse</returns>
        bool Equals(ISegment3D other, double tolerance);
    }
}

namespace PRIBEREN.Model
{
    /// <summary>
    /// A value of a model object kept in the generated data of its platform object: definition
    /// properties live in the source's definition data, the others in the occurrence data.
    /// Setting a different value writes it at once.
    /// </summary>
    internal abstract class ModelProperty<T> : IModelProperty
    {
        protected readonly string _Name;
        private readonly T _DefValue;
        private readonly IInstanceRef _Owner;
        private T _Value;

        internal ModelProperty(string name, T defValue, IInstanceRef owner, bool isDefProp)
        {
            _Name = name;
            _DefValue = defValue;
            _Value = defValue;
            _Owner = owner;
            IsDefProp = isDefProp;
        }

        public static implicit operator T(ModelProperty<T> property) => property.Value;

        public bool IsDefProp { get; }

        public T Value
        {
            get => _Value;
            set
            {
                if (value is null ? _Value is null : !(_Value is null) && AreEqual(_Value, value))
                    return;
                _Value = value;
                WriteToGen();
            }
        }

        public void Write() => WriteToGen();

        /// <summary>A value the data does not hold keeps the one set before (e.g. on a new object).</summary>
        public void Read() => _Value = Read(GetGen(), _Value);

        protected IGenData GetGen() => IsDefProp ? _Owner?.Source?.DefinitionGenData : _Owner?.OccurrenceGenData;

        protected abstract T Read(IGenData gen, T defVal);

        protected abstract bool AreEqual(T first, T second);

        protected abstract void WriteToGen();
    }
}

namespace LorreVex.Setting.Domain.Common
{
    /// <summary>
    /// Weight of a property in mapping; Default is the weight of a setting never given one.
    /// </summary>
    public class MappingWeight
    {
        public static readonly MappingWeight Default = new MappingWeight(1m);

        public MappingWeight(decimal value)
        {
            Value = value;
        }

        public decimal Value { get; }
    }
}

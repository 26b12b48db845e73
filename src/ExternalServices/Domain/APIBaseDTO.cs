namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Two values posted as the body of a web service call (e.g. a report name and its parameters).
    /// </summary>
    public class APIBaseDTO<T1, T2>
    {
        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }

        public APIBaseDTO()
        {
        }

        public APIBaseDTO(T1 Value1, T2 Value2)
        {
            this.Value1 = Value1;
            this.Value2 = Value2;
        }
    }

    /// <summary>
    /// Three values posted as the body of a web service call (e.g. report name, parameters and file type).
    /// </summary>
    public class APIBaseDTO<T1, T2, T3> : APIBaseDTO<T1, T2>
    {
        public T3 Value3 { get; set; }

        public APIBaseDTO()
        {
        }

        public APIBaseDTO(T1 Value1, T2 Value2, T3 Value3) : base(Value1, Value2)
        {
            this.Value3 = Value3;
        }
    }
}

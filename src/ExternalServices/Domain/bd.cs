namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// A pair of values posted as the body of a web service call (e.g. old and new customer code).
    /// </summary>
    public class bd<T1, T2>
    {
        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }

        public bd()
        {
        }

        public bd(T1 Value1, T2 Value2)
        {
            this.Value1 = Value1;
            this.Value2 = Value2;
        }
    }
}

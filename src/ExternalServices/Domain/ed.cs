namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// A single value posted as the body of a web service call whose filter travels elsewhere.
    /// </summary>
    public class ed<T>
    {
        public T Value { get; set; }

        public ed()
        {
        }

        public ed(T Value)
        {
            this.Value = Value;
        }
    }
}

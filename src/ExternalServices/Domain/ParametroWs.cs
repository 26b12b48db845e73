namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// One value posted as the body of a web service call (e.g. the id of the product to delete).
    /// </summary>
    public class ParametroWs<T>
    {
        public T Value { get; set; }

        public ParametroWs()
        {
        }

        public ParametroWs(T Value)
        {
            this.Value = Value;
        }
    }
}

/*
 * Wraps any IDesc model with the acting user, a timestamp and the originating menu. ClassName and
 * ActionDetailsDescription are computed on each read from Model. If Model is null, reading either
 * of them throws.
 */
namespace Faturacao.Logs.Models
{
    public class GenericLog<T> where T : IDesc
    {
        public string ClassName { get => Model.GetType().Name; }
        public string IDUtilizador { get; set; }
        public System.DateTime Data { get; set; }
        public string FromMenu { get; set; }
        public string ActionDetailsDescription { get => Model.HumanName; }
        public T Model { get; set; }
    }
}

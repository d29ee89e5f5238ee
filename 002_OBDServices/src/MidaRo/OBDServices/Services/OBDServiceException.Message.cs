namespace MidaRo.OBDServices.Services
{
    public partial class OBDServiceException
    {
        /// <summary>
        /// For subclasses that set ServiceID themselves.
        /// </summary>
        protected OBDServiceException(string message) : base(message)
        {
        }
    }
}

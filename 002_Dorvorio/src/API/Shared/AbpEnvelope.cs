namespace API.Shared
{
    /// <summary>
    /// The envelope the API wraps every answer in: the result, whether the call succeeded, and
    /// the error when it did not.
    /// </summary>
    public class AbpEnvelope<T>
    {
        public T result { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }
    }
}

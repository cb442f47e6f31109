namespace DorsaLix
{
    /// <summary>
    /// Ok is true while no error message is set.
    /// </summary>
    public class CResult
    {
        public string ErrorMessage { get; set; }

        public bool Ok { get { return string.IsNullOrEmpty(ErrorMessage); } }
    }

    public class CResult<T> : CResult
    {
        public T Result { get; set; }
    }
}

namespace Framework.Common
{
    /// <summary>
    /// Answer of a back-end call; a list answer also carries the total row count for the pager.
    /// </summary>
    public class ServiceResult<T>
    {
        public bool IsSuccess { get; set; }
        public T? Result { get; set; }
        public string? ErrorMessage { get; set; }
        public int Total { get; set; }
    }
}

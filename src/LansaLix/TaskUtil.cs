using System.Threading.Tasks;

namespace LansaLix
{
    public static class TaskUtil
    {
        /// <summary>
        /// Blocks until the task completes and returns its result; a fault is rethrown as the
        /// original exception rather than an AggregateException.
        /// </summary>
        public static T WaitForResult<T>(Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }
    }
}

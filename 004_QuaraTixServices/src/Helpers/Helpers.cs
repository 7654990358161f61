using System.Threading.Tasks;

namespace QuaraTix.Services.Helpers
{
    /// <summary>
    /// Small helpers shared by the services.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Blocks until the task ends; a failure surfaces as the task's AggregateException.
        /// </summary>
        public static void WaitForResult(Task task)
        {
            task.Wait();
        }
    }
}

/*
 * Prefixes a message with a resource-defined label and a colon, for fatal errors, errors or
 * warnings.
 */
namespace WelnoRio.Helpers
{
    public class Messages
    {
        public static string FatalError(string msg)
        {
            return $"{WelnoRio.Base.BaseResources.FatalError}: {msg}";
        }

        public static string Error(string msg)
        {
            return $"{WelnoRio.Base.BaseResources.Error}: {msg}";
        }

        public static string Warning(string msg)
        {
            return $"{WelnoRio.Base.BaseResources.Warning}: {msg}";
        }
    }
}

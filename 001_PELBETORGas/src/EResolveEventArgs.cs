using System.Reflection;

namespace PELBETOR.Gas
{
    public class EResolveEventArgs
    {
        private readonly Assembly assembly;

        /// <summary>
        /// assembly must not be null, because ResolveVersion reads its name on every call.
        /// </summary>
        public EResolveEventArgs(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// Phiên bản của assembly
        /// </summary>
        public string ResolveVersion => assembly.GetName().Version.ToString();
    }
}

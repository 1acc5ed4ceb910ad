namespace Rennodex.IO.ProjectAccess
{
    /// <summary>
    /// Reads a chromatography project for a calculation: injections and their channels.
    /// </summary>
    public interface IProjectProvider
    {
        InjectionList GetInjections();

        void LoadChannels(InjectionList injections);
    }

    /// <summary>
    /// The host's access to the chromatography project a calculation works on.
    /// </summary>
    public class ProjectAccessManager
    {
        public IProjectProvider Provider { get; private set; }

        public string ProjectPath { get; private set; }

        public ProjectAccessManager(IProjectProvider provider)
        {
            Provider = provider;
        }

        public void Connect(string projectPath)
        {
            ProjectPath = projectPath;
        }
    }
}

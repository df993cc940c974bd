namespace Renmenia
{
    // Holds the version check of the client; Global creates the one instance
    public class VersionHelper
    {
    }
}

namespace RenriLix
{
    /// <summary>
    /// Base of a compiled sign-on script, class RenriLix.&lt;ScriptName&gt;. The agent sets typeName and
    /// fileVersion, then calls eventInit, where the script subscribes to the events.
    /// </summary>
    public abstract class SSOScript
    {
        public string typeName;
        public string fileVersion;

        public abstract void eventInit(IRenriLix renriLix, Log log);
    }
}

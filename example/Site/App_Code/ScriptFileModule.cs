/*
 * Configures the base virtual-file mapping module for the ".js" extension.
 */
using VirtualTemplates;

public class ScriptFileModule : VirtualFileHandlerMappingModule
{
    public ScriptFileModule()
        : base(".js")
    {
    }
}

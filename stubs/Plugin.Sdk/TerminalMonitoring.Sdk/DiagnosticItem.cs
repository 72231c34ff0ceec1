// Stand-in for the maker's terminal monitoring SDK: one line of a plug-in's self-check.
namespace TerminalMonitoring.Sdk.Models
{
    public class DiagnosticItem
    {
        public string DiagnosticKey { get; set; }
        public string Description { get; set; }
        public bool Success { get; set; }
    }
}

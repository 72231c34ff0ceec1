/*
 * Declares a service that hands back diagnostic items, as DiagnosticItem values, in one
 * enumerable.
 */
using System.Collections.Generic;
using TerminalMonitoring.Sdk.Models;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис для диагностики.
    /// </summary>
    public interface IDiagnosticService
    {
        IEnumerable<DiagnosticItem> GetDiagnosticItems();
    }
}

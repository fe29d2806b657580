/*
 * Holds one snapshot of live diagnostics for a search index: a name-to-text map of properties and
 * the engine's diagnostic message. It only stores what its constructor receives and exposes it
 * through properties.
 */
using System.Collections.Generic;

namespace GallaTix.Diagnostics
{
    public class LiveSearchIndexDiagnostics
    {
        private Dictionary<string, string> _integrationModuleDiagnostics;
        private string _gallaTixEngineDiagnostics;

        internal Dictionary<string, string> IntegrationModuleDiagnostics
        {
            get { return _integrationModuleDiagnostics; }
            set { _integrationModuleDiagnostics = value; }
        }

        public string GallaTixEngineDiagnostics
        {
            get { return _gallaTixEngineDiagnostics; }
            set { _gallaTixEngineDiagnostics = value; }
        }

        public LiveSearchIndexDiagnostics(Dictionary<string, string> properties, string gallatixDiagnostics)
        {
            // The dictionary is kept by reference, so later changes the caller makes to it show up
            // here.
            _integrationModuleDiagnostics = properties;
            _gallaTixEngineDiagnostics = gallatixDiagnostics;
        } 
    }
}

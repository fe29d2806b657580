/*
 * Diagnostic access to search configuration, marked as a global and overridable service: it reads
 * index diagnostics in bulk or by name, registers an index configuration and reports version
 * information.
 */
using System.Collections.Generic;
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;

namespace GallaTix.Diagnostics
{
    /// <summary>
    /// Lives in GallaTix.Diagnostics, not GallaTix.Configuration, so callers must import that
    /// namespace.
    /// </summary>
    public interface IConfigurationDiagnostic : IGallaTixOverridable, IGlobalService
    {
        List<SearchIndexDiagnosticData> GetSearchIndices();
        SearchIndexDiagnosticData GetSearchIndex(string searchIndexName);
        void AddSearchIndex(GallaTixSearchIndexConfiguration searchIndexConfiguration);
        /// <summary>
        /// Default services come back as a single string, but SetDefaultServices takes a typed list
        /// of overrides.
        /// </summary>
        string GetDefaultServices();
        void SetDefaultServices(List<GallaTixServiceOverride> defaultServices);
        VersionInformation GetVersionInformation();
    }
}

/*
 * Internal code kind: Unknown is 0, then JavaScript and StyleSheet.
 */
namespace Microsoft.Ajax.Utilities.Configuration
{
    enum CodeType
    {
        Unknown,
        JavaScript,
        StyleSheet
    }
}

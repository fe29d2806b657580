/*
 * Builds a comma-separated list of the lowercased, single-quoted names of entries granting read
 * access, with apostrophes removed, e.g. "'everyone', 'editors'"; if none grant read, the result
 * is an empty string.
 */
using EPiServer.Security;

namespace GallaTix.EPiServer
{
    public static class Security
    {
        public static string GetACL(RawACE[] acl)
        {
            string perms = string.Empty;

            foreach (RawACE ace in acl)
            {
                if ((ace.Access & AccessLevel.Read) == AccessLevel.Read)
                {
                    if (perms != string.Empty)
                    {
                        perms += ", ";
                    }
                    perms += "'" + ace.Name.ToLower().Replace("'", "") + "'";
                }
            }
            return perms;
        }
    }
}

/*
 * Attaches a base path and a file-or-folder flag to a serialized field, for inspector code to
 * read.
 */
using UnityEngine;

namespace Evritro.CMS
{
    public class ValidateLocationAttribute : PropertyAttribute
    {
        public string BasePath;
        public bool IsFile;

        public ValidateLocationAttribute(string basePath, bool isFile = false)
        {
            BasePath = basePath;
            IsFile = isFile;
        }
    }
}

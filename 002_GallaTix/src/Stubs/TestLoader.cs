/*
 * Resolves language files from gallatix\localization under the application base directory, after
 * removing \bin\Debug or bin\Release so runs from build output reach the project folder.
 */
using System;
using System.IO;
using GallaTix.Extensions.Default.Internal;

namespace GallaTix.Stubs
{
    internal class TestLoader : AbstractLanguageFileProvider
    {
        protected override string GetDirectoryPath()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory.Replace(@"\bin\Debug", string.Empty);
            baseDirectory = baseDirectory.Replace(@"bin\Release", string.Empty);

            var directoryPath = Path.Combine(baseDirectory, @"gallatix\localization");
            return directoryPath;
        }
    }
}

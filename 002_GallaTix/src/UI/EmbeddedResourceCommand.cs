/*
 * Serves embedded CSS, JavaScript and PNG resources over HTTP for the embedded-resource command.
 * Execute first checks the browser's If-Modified-Since date against the assembly's last-modified
 * time. If the cached copy is current, it answers 304 Not Modified. Otherwise it picks the content
 * type and payload from the resource type. CSS and JS requests list enum member ids separated by
 * commas; their files are read, joined in order and optionally minified, while an image is read as
 * raw bytes by file name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Ajax.Utilities;

namespace GallaTix.UI
{
    public class EmbeddedResourceCommand : BaseHttpHandlerCommand
    {
        public override HttpCommandResult Execute(CommandData commandData)
        {
            // The base result is filled in here rather than replaced, and both the 304 path and
            // the normal path set a far-future Expires header so browsers keep their copy.
            var result = base.Execute(commandData);
            var browserSentDate = string.Empty;

            if (commandData.Context != null)
            {
                browserSentDate = commandData.Context.Request.Headers["If-Modified-Since"];
            }

            if (!string.IsNullOrEmpty(browserSentDate))
            {
                // The invariant culture is used so the HTTP date is read the same way under any
                // server culture.
                var modifiedSinceDate = DateTime.Parse(browserSentDate, CultureInfo.InvariantCulture);
                // An assembly timestamp at or before the browser's date means nothing has changed
                // since it cached the response, so no body is built.
                if (HttpCommandResult.GetLastModifiedAssembly() <= modifiedSinceDate)
                {
                    result.StatusCode = HttpStatusCode.NotModified; // Tell the browser it's cached
                    result.SetFarFutureExpiresHeader = true;
                    return result;
                }
            }

            // A resource type other than these three leaves the content type and data unset, yet
            // the result is still returned with the Expires header.
            switch (commandData.EmbeddedResourceTypes)
            {
                case EmbeddedResourceTypes.css:
                    result.ContentType = "text/css";
                    result.StringData = ReturnHtmlResource(EmbeddedResourceTypes.css, commandData.FileIds, commandData.Minified);
                    break;

                case EmbeddedResourceTypes.js:
                    result.ContentType = "text/javascript";
                    result.StringData = ReturnHtmlResource(EmbeddedResourceTypes.js, commandData.FileIds, commandData.Minified);
                    break;

                case EmbeddedResourceTypes.image:
                    // Every image is labelled PNG, whatever extension the requested file name has.
                    result.ContentType = "image/png";
                    result.BinaryData = ReturnImage(commandData.FileName);
                    break;
            }

            result.SetFarFutureExpiresHeader = true;

            return result;
        }

        public override bool CanExecuteCommand(CommandTypes command)
        {
            return command == CommandTypes.EmbeddedResource;
        }

        private string ReturnHtmlResource(EmbeddedResourceTypes embeddedResourceType, string fileIds, bool minified)
        {
            // Ids such as "A,,B" yield A and B because empty pieces are dropped, and the files are
            // appended in the listed order.
            var ids = fileIds.Split(new[] { ",", }, StringSplitOptions.RemoveEmptyEntries);

            var embeddedResourceString = new StringBuilder();

            foreach (var id in ids)
            {
                object resourceEnum = null;

                switch (embeddedResourceType)
                {
                    case EmbeddedResourceTypes.js:
                        // Each id must be a member name or numeric value of the matching enum, or
                        // Enum.Parse throws.
                        resourceEnum = (JavaScripts)Enum.Parse(typeof(JavaScripts), id);
                        break;
                    case EmbeddedResourceTypes.css:
                        resourceEnum = (Stylesheets)Enum.Parse(typeof(Stylesheets), id);
                        break;
                }

                // For css and member X this builds "GallaTix.UI.Files.css.X.css"; folder and
                // extension both come from the resource type.
                var resource = string.Format("GallaTix.UI.Files.{0}.{1}.{2}", embeddedResourceType, resourceEnum, embeddedResourceType);

                Stream resourceStream;
                if (!Common.ResourceUtility.GetResourceStream(typeof(Common.ResourceUtility).Assembly, resource, out resourceStream))
                {
                    // A single missing resource makes the whole response empty, dropping any files
                    // already appended.
                    return string.Empty;
                }

                using (var reader = new StreamReader(resourceStream))
                    embeddedResourceString.Append(reader.ReadToEnd());
            }

            // Minification runs once on the joined text, not file by file.
            if (minified)
            {
                return MinifyString(embeddedResourceString.ToString(), embeddedResourceType);
            }

            return embeddedResourceString.ToString();
        }

        private string MinifyString(string source, EmbeddedResourceTypes embeddedResourceType)
        {
            var minifier = new Minifier();

            switch (embeddedResourceType)
            {
                case EmbeddedResourceTypes.js:
                    return minifier.MinifyJavaScript(source);

                case EmbeddedResourceTypes.css:
                    return minifier.MinifyStyleSheet(source);
            }

            // Only js and css are passed in by ReturnHtmlResource; any other type gets an empty
            // string.
            return string.Empty;
        }

        private byte[] ReturnImage(string fileName)
        {
            var resource = string.Format("GallaTix.UI.Files.images.{0}", fileName);

            Stream resourceStream;
            // Images are looked up in the assembly of this command's runtime type, while CSS and
            // JS come from the assembly that holds ResourceUtility.
            if (!Common.ResourceUtility.GetResourceStream(GetType().Assembly, resource, out resourceStream))
            {
                // This null becomes the result's BinaryData when the image is not found.
                return null;
            }

            // The buffer is sized from the stream's full length and filled by one Read call.
            var bytesInStream = new byte[resourceStream.Length];
            using (resourceStream)
                resourceStream.Read(bytesInStream, 0, (int)resourceStream.Length);

            return bytesInStream;
        }
    }
}

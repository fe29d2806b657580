using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GallaTix.UI;

namespace GallaTix.Extensions.Default.Internal
{
    /// <summary>
    /// Collects meta tags with Add and renders them for a data object of type T; Configure runs
    /// before each render.
    /// </summary>
    public abstract class DefaultMetaTagHandler<T> : IMetaTagHandler where T:class
    {
        protected List<MetaTag<T>> MetaTags = new List<MetaTag<T>>();

        /// <summary>
        /// This method will be called before meta tags are generated
        /// </summary>
        /// <typeparam name="T">Data object type for corresponding meta tag handler</typeparam>
        /// <param name="data"></param>
        public abstract void Configure(T data);

        /// <summary>
        /// Adds a new meta tag.
        /// </summary>
        /// <param name="name">The name of the meta tag</param>
        /// <param name="content">The lambda function that retrieves a string for the content attribute value</param>
        public void Add(string name, Func<T, string> content)
        {
            MetaTags.Add(new MetaTag<T>(name, content));
        }

        /// <summary>
        /// Adds a new meta tag.
        /// </summary>
        /// <param name="name">The name of the meta tag</param>
        /// <param name="content">The content attribute value</param>
        public void Add(string name, string content)
        {
            MetaTags.Add(new MetaTag<T>(name, content));
        }

        /// <summary>
        /// Configure runs before rendering on every call, so tags it adds are appended again each
        /// time unless it clears MetaTags first.
        /// </summary>
        protected string GenerateMetaTags(T data)
        {
            Configure(data);
            var sb = new StringBuilder();
            // The list is copied so rendering iterates a snapshot of the tags.
            MetaTags.ToList().ForEach(m => GenerateMetaTag(m, data, sb));
            return sb.ToString();
        }

        private void GenerateMetaTag(MetaTag<T> metaTag, T data, StringBuilder sb)
        {
            var tag = metaTag.CreateMetaTag(data);
            // A tag that renders to null or empty is skipped, so no blank line is written for it.
            if (string.IsNullOrEmpty(tag)) return;
            sb.AppendLine(tag);
        }

        /// <summary>
        /// Untyped entry point for IMetaTagHandler: a null or wrongly typed object throws
        /// ArgumentException naming the actual type.
        /// </summary>
        public string GenerateMetaTags(object data)
        {
            if (!(data is T))
            {
                throw new ArgumentException(string.Format("data object must be of type {0}. It is {1}",
                    typeof(T), data == null ? "null" : data.GetType().Name));
            }
            return GenerateMetaTags(data as T);
        }
    }
}

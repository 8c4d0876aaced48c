/*
 * Reads feed subscription lists into a tree of FeedCategory objects and writes such a tree back as
 * OPML. Two readers exist: a SharpReader list, whose feed descriptions and page links come from
 * cached per-feed XML files beside it, and plain OPML, where outlines with a feed type or URL
 * become feeds and others become nested categories. Either loader returns null when the main file
 * cannot be loaded. Feeds and categories are created with their parent passed in and the new
 * object is not kept here. Saving writes feeds first, then subcategories, recursively.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace BlogReader
{
    /// <summary>
    /// Opml 为 Outline Processor Markup Language 
    /// 主要用于 RSS 文件列表，用以在 RSS 阅读器之间共享文件订阅列表
    /// </summary>
    internal sealed class Opml
    {
        /// <summary>
        /// Private constructor; only the static members are used.
        /// </summary>
        private Opml()
        {
        }


        /// <summary>
        /// Returns null if the file cannot be loaded or its root is not "feeds". Top-level feeds go
        /// into a new category, and each feed category under the root becomes one subcategory
        /// holding only its direct feeds.
        /// </summary>
        public static FeedCategory LoadSharpReader(string fileName)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // No resolver, so external DTDs or entities referenced by the file are not fetched
            // while loading.
            xmlDocument.XmlResolver = null;
            try
            {
                xmlDocument.Load(fileName);
            }
            catch 
            {
                return null;
            }
            // Cache files sit in a "cache" folder next to the list file: for "C:\data\list.xml"
            // this gives "C:\data\cache\".
            string cacheDirectoy = fileName.Substring(0, fileName.LastIndexOf("\\"));
            cacheDirectoy += "\\cache\\";


            XPathNavigator xpathNav = xmlDocument.CreateNavigator();
            FeedCategory baseFeedCategory = null;
            XPathNodeIterator xpathNodeIterator = xpathNav.Select("feeds");
            if (xpathNodeIterator.MoveNext())
                baseFeedCategory = new FeedCategory("SharpReader导入的Blog目录");
            else
                return null;

            xpathNodeIterator = xpathNav.Select("feeds/RssFeed");
            ParseFeedSharpReader(xpathNodeIterator, baseFeedCategory, cacheDirectoy);

            xpathNodeIterator = xpathNav.Select("feeds/RssFeedsCategory");
            ParseFeedCategorySharpReader(xpathNodeIterator, baseFeedCategory, cacheDirectoy);


            return baseFeedCategory;
        }


        /// <summary>
        /// One feed per node, titled and addressed from the "name" and "url" attributes. A feed
        /// whose cache file cannot be loaded is skipped entirely; if loaded, description and page
        /// link come from rss/Description and rss/WebPageUrl, each empty when missing.
        /// </summary>
        private static void ParseFeedSharpReader(XPathNodeIterator nodeIterator, FeedCategory feedCategory,string filePath)
        {
            while (nodeIterator.MoveNext())
            {
                string title = nodeIterator.Current.GetAttribute("name", "");
                string url = nodeIterator.Current.GetAttribute("url", "");
                string cacheFileName = filePath + MakeFileNameSharpReader(url);

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                try
                {
                    xmlDocument.Load(cacheFileName);
                }
                catch
                {
                    continue;
                }
                XPathNavigator xNav = xmlDocument.CreateNavigator();
                string description= "";
                string link = "";
                XPathNodeIterator xNodeIterator = xNav.Select("rss/Description");
                if (xNodeIterator.MoveNext())
                    description = xNodeIterator.Current.Value;
                xNodeIterator = xNav.Select("rss/WebPageUrl");
                if (xNodeIterator.MoveNext())
                    link = xNodeIterator.Current.Value;

                Channel channel = new Channel();
                channel.Title = title;
                channel.Description = description;
                channel.Link = link;

                new Feed(feedCategory, channel, url);
            }

            return;
        }

        /// <summary>
        /// Cache file name is the URL text after its last "//", with every '/' and '?' replaced by
        /// '-': "h/feed?id=1" becomes "h-feed-id=1.xml". A name already ending in "xml", with or
        /// without a dot, gets no extension added.
        /// </summary>
        private static string MakeFileNameSharpReader(string Url)
        {
            string ret = Url.Substring(Url.LastIndexOf("//") + 2);
            ret = ret.Replace('/', '-');
            ret = ret.Replace('?', '-');

            if (!ret.EndsWith("xml"))
                ret = ret + ".xml";
            return ret;
        }
        /// <summary>
        /// Each category node gets a subcategory under the given parent, filled only from its
        /// direct feed children; deeper nesting is not read.
        /// </summary>
        private static void ParseFeedCategorySharpReader(XPathNodeIterator nodeIterator, FeedCategory feedCategory, string filePath)
        {
            while (nodeIterator.MoveNext())
            {
                string title = nodeIterator.Current.GetAttribute("name",string.Empty);
                FeedCategory subFeedCategory = new FeedCategory(title, feedCategory);

                XPathNodeIterator subNodeIterator = nodeIterator.Current.SelectChildren("RssFeed", "");
                ParseFeedSharpReader(subNodeIterator, subFeedCategory,filePath);

            }
        }

        /// <summary>
        /// The root category is named from opml/head/title, falling back to a fixed name when the
        /// head has no title; it returns null only when the file fails to load.
        /// </summary>
        public static FeedCategory LoadOpml(string fileName)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            try
            {
                xmlDocument.Load(fileName);
            }
            catch
            {
                return null;
            }

            XPathNavigator xpathNav = xmlDocument.CreateNavigator();
            FeedCategory baseFeedCategory = null;
            XPathNodeIterator xpathNodeIterator = xpathNav.Select("opml/head/title");
            if (xpathNodeIterator.MoveNext())
                baseFeedCategory = new FeedCategory(xpathNodeIterator.Current.Value);
            else
                baseFeedCategory = new FeedCategory("刚导入Blog目录");


            xpathNodeIterator = xpathNav.Select("opml/body/outline");
            ParseFeedOpml(xpathNodeIterator, baseFeedCategory);

            return baseFeedCategory;
        }




        /// <summary>
        /// An outline with a non-empty "type" or "xmlUrl" is a feed; any other outline becomes a
        /// category and its child outlines are read recursively into it. Example: type="rss" with
        /// no xmlUrl still gives a feed, with an empty URL.
        /// </summary>
        private static void ParseFeedOpml(XPathNodeIterator nodeIterator, FeedCategory feedCategory)
        {
            while (nodeIterator.MoveNext())
            {
           
                string title = nodeIterator.Current.GetAttribute("title", "");

                if (nodeIterator.Current.GetAttribute("type", "").Length > 0 || nodeIterator.Current.GetAttribute("xmlUrl", "").Length > 0)
                {
                    string description = nodeIterator.Current.GetAttribute("description", "");
                    string url = nodeIterator.Current.GetAttribute("xmlUrl", "");
                    string link = nodeIterator.Current.GetAttribute("htmlUrl", "");

                    Channel channel = new Channel();
                    channel.Title = title;
                    channel.Description = description;
                    channel.Link = link;


                    new Feed(feedCategory, channel, url);
                }
                else
                {
                    FeedCategory subFeedCategory = new FeedCategory(title, feedCategory);

                    XPathNodeIterator subNodeIterator = nodeIterator.Current.SelectChildren("outline", "");
                    ParseFeedOpml(subNodeIterator, subFeedCategory);

                }
            }
        }

        /// <summary>
        /// The category name is escaped before being spliced into the skeleton markup, so
        /// characters such as '&lt;' or '&amp;' cannot break LoadXml. The target file is written
        /// with Save, replacing any existing file.
        /// </summary>
        public static void Save(string fileName, FeedCategory feedCategory)
        {
            XmlDocument oXmlDocument = new XmlDocument();
            oXmlDocument.LoadXml("<opml><head><title>" + System.Security.SecurityElement.Escape(feedCategory.Name) + "</title></head><body></body></opml>");
            XmlNode oBodyNode = oXmlDocument.SelectSingleNode("opml/body");
            TransformToOpml(feedCategory, oBodyNode, oXmlDocument);
            oXmlDocument.Save(fileName);
        }

        /// <summary>
        /// Feeds are written as outlines with type "rss" plus title, description, xmlUrl and
        /// htmlUrl; categories as outlines with only a title, filled recursively. Since category
        /// outlines have neither type nor xmlUrl, ParseFeedOpml reads them back as categories.
        /// </summary>
        private static void TransformToOpml(FeedCategory feedCategory, XmlNode node, XmlDocument doc)
        {
            foreach (Feed channel in feedCategory.Feeds)
            {
                XmlNode xOutlineNode = doc.CreateNode(XmlNodeType.Element, "outline", "");
                XmlAttribute outlineAttribute = doc.CreateAttribute("type");
                outlineAttribute.Value = "rss";
                xOutlineNode.Attributes.Append(outlineAttribute);

                outlineAttribute = doc.CreateAttribute("title");
                outlineAttribute.Value = channel.Name;
                xOutlineNode.Attributes.Append(outlineAttribute);

                outlineAttribute = doc.CreateAttribute("description");
                outlineAttribute.Value = channel.Description;
                xOutlineNode.Attributes.Append(outlineAttribute);

                outlineAttribute = doc.CreateAttribute("xmlUrl");
                outlineAttribute.Value = channel.Url;
                xOutlineNode.Attributes.Append(outlineAttribute);

                outlineAttribute = doc.CreateAttribute("htmlUrl");
                outlineAttribute.Value = channel.Link;
                xOutlineNode.Attributes.Append(outlineAttribute);

                

                node.AppendChild(xOutlineNode);
            }

            foreach (FeedCategory directory in feedCategory.FeedCategorys)
            {
                XmlNode xChildNode = doc.CreateNode(XmlNodeType.Element, "outline", "");
                XmlAttribute ChildAttribute = doc.CreateAttribute("title");
                ChildAttribute.Value = directory.Name;
                xChildNode.Attributes.Append(ChildAttribute);

                node.AppendChild(xChildNode);
                TransformToOpml(directory, xChildNode, doc);
            }
        }
    }
}

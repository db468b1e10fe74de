/*
 * Extension methods that find, remove and add XML elements by dot-separated paths of element names
 * such as "a.b.c". Each step of a path is resolved in the root's default namespace, and the remove
 * and add methods all locate their target through GetToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    internal static class XmlHelper
    {
        public static XElement GetToken(this XElement root, string path)
        {
            string[] tokens = path.Split('.');
            XElement element;
            XNamespace ns = root.GetDefaultNamespace();

            // An empty path returns the root itself, because splitting "" yields one empty token.
            if (tokens.Length < 1 || string.IsNullOrEmpty(tokens[0]))
            {
                return root;
            }

            // Each step takes the first child with that name, so "a.b" gives the first b inside
            // the first a; a missing step makes First throw.
            element = root.Elements(ns + tokens[0]).First();

            for (int i = 1; i < tokens.Length; ++i)
            {
                element = element.Elements(ns + tokens[i]).First();
            }

            return element;
        }

        public static void RemoveToken(this XElement element, string path)
        {
            XElement aimedElement = GetToken(element, path);
            aimedElement.Remove();
        }

        public static void AddEmptyToken(this XElement element, string path)
        {
            XNamespace ns = element.GetDefaultNamespace();


            string[] tokens = path.Split('.');
            // For "a.b.c" the container is the element at "a.b"; for a single name the joined
            // prefix is "", so the root receives the new element.
            XElement container = GetToken(element, string.Join(".",tokens.Take(tokens.Length-1)));
            XElement newElement = new XElement(ns + path.Split('.').Last());

            container.Add(newElement);
        }

        public static void AddTokens(this XElement root, IEnumerable<XElement> element, string toPath)
        {
            XNamespace ns = root.GetDefaultNamespace();
            string[] tokens = toPath.Split('.');

            // The given elements are appended as children of the element found at toPath.
            XElement container = GetToken(root, string.Join(".", toPath));
            container.Add(element);
        }
    }
}

/*
 * Builds an element's effective style by collecting matching style templates from its ancestors
 * and from the session, then combining them with the element's own style. create walks up the
 * WeakParent chain and asks applyTemplateRef to test each template of every style container it
 * passes, then does the same for the session's global styles. A template matches either by id
 * against the element's style reference, or by a selector over the tag name or a named property or
 * field. getGlobalStyle separately finds the session-wide template written for one element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AlnoLio
{
    class BWStyleFactory
    {
        /// <summary>
        /// Scratch lists reused by every create call, one for id matches and one for selector
        /// matches. Both are emptied before and after use, and the lock in create on _colRef guards
        /// the pair.
        /// </summary>
        private static List<BWStyle>
            _colRef = new List<BWStyle>();
        private static List<BWStyle>
            _colSel = new List<BWStyle>();

        #region BWStyle creation
        public static BWStyle create(BWElement e)
        {
            BWStyle ret;
            lock (_colRef)
            {
                _colRef.Clear();
                _colSel.Clear();

                // The walk starts at the parent, so templates held by the element itself are not
                // consulted; nearer ancestors are visited first.
                for (BWElement h = e.WeakParent; h != null; h = h.WeakParent)
                {
                    if (h is BWStyleContainer)               // form style id
                    {
                        BWStyleContainer bc = h as BWStyleContainer;
                        if (bc.hasStyleTemplates())
                        {
                            foreach (BWStyle s in bc.getStyleTemplates())
                            {
                                BWStyleFactory.applyTemplateRef(s, e, _colRef, _colSel);
                            }
                        }
                    }
                }
                {
                    BWStyle[] ss = e.Session != null ? e.Session.GlobalStyle : null;
                    if (ss != null)
                    {
                        foreach (BWStyle s in ss)                               // session styles
                            BWStyleFactory.applyTemplateRef(s, e, _colRef, _colSel);
                    }
                }
                // Each match is inserted at the front, so later finds come first: a template from
                // the parent (A), one from the grandparent (B) and a session one (C) give [C, B,
                // A]. Id matches then follow the selector matches and the element's own Style
                // comes last, so combine receives [C, B, A, id matches, Style].
                _colSel.AddRange(_colRef);
                _colRef.Clear();
                if (e.Style != null)
                    _colSel.Add(e.Style);
                // The lists are cleared after combining so no styles stay referenced from the
                // static lists between calls.
                ret = BWStyle.combine(_colSel.ToArray());
                _colSel.Clear();
            }
            return ret;
        }

        #endregion

        public static Boolean applyTemplateRef(BWStyle s, BWElement e, List<BWStyle> refs, List<BWStyle> sels)
        {
            if (s == null || e == null) return false;

            // An id match takes precedence: a template whose id equals the element's _styleref,
            // ignoring case, goes to refs and its selector is not examined.
            if (
                s.id != null &&                                 // value from style id
                BWSysUtils.equalsIgnoreCase(s.id, e._styleref)
            )
            {
                refs.Insert(0, s);
                return true;
            }
            else if (s.select == null) return false;

            string key, val;

            // Splitting on "@" and "=" tells the selector forms apart: "tagname='bw:button'" gives
            // two parts, and "@name='x'" gives three, with an empty first part.
            string[] parts = s.select.Split(new string[] { "@", "=" }, StringSplitOptions.None);

            switch (parts.Length)
            {
                case 2:
                    key = parts[0];
                    // Drops the first and last character, the quotes around the value.
                    val = parts[1].Substring(1, parts[1].Length - 2);

                    if (BWSysUtils.equalsIgnoreCase(key, "tagname"))
                    {
                        // Keeps what follows the first colon, so "bw:button" looks up "button"; a
                        // value without a colon stays whole, because IndexOf returns -1.
                        val = val.Substring(val.IndexOf(':') + 1);

                        BWElemSpec st = BWCtrlTypeRegistry.Instance.byXmlName(val);
                        // The registered type must equal the element's runtime type exactly;
                        // subclasses do not match.
                        if (st != null && st.getElemType().Equals(e.GetType()))
                        {
                            sels.Insert(0, s);
                            return true;
                        }
                    }
                    break;

                case 3:
                    // Whatever precedes @ is ignored; the key names a public instance property,
                    // matched ignoring case, or else a field.
                    key = parts[1];                                 // indirect style template
                    val = parts[2].Substring(1, parts[2].Length - 2);

                    Type type = e.GetType();

                    PropertyInfo pi = type.GetProperty(key, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    // A property that is found decides the result alone; the field lookup below
                    // runs only when no such property exists.
                    if (pi != null)
                    {
                        // The match succeeds only when the property value is a string equal to
                        // val, and the comparison is case-sensitive.
                        if (val.Equals(pi.GetValue(e, null)))
                        {
                            sels.Insert(0, s);
                            return true;
                        }
                        else return false;
                    }

                    // GetField without flags finds public members only and compares the name with
                    // case; the match needs the same string-only equality as for properties.
                    FieldInfo fi = type.GetField(key);
                    if (fi != null)
                    {
                        if (val.Equals(fi.GetValue(e)))
                        {
                            sels.Insert(0, s);
                            return true;
                        }
                    }
                    break;
            }
            // Other part counts, and two-part selectors whose key is not tagname or whose tag does
            // not match, give false.
            return false;
        }

        public static BWStyle getGlobalStyle(Type t)
        {
            // The main controller comes from the global dictionary; without it or a current
            // session there is nothing to search and null is returned.
            BWController ctrl = (BWController)BWController._globalDict["MainController"];
            if (ctrl != null && ctrl.CurrentSession != null)
            {
                BWStyle[] ss = ctrl.CurrentSession.GlobalStyle;
                if (ss != null)
                {
                    BWElemSpec st = BWCtrlTypeRegistry.Instance.byBWType(t);
                    if (st != null)
                    {
                        // Builds the exact selector text, e.g. "tagname='bw:button'" for a type
                        // registered as button. Unlike applyTemplateRef, the match is an exact,
                        // case-sensitive string comparison, so selectors spelled differently are
                        // not found.
                        string selector = string.Format("tagname='bw:{0}'", st.xmlname);
                        return Array.Find(ss,
                            style => (style.select != null) && style.select.Equals(selector)
                        );
                    }
                }
            }
            return null;
        }
    }

}

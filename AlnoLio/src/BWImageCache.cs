/*
 * Resolves images described by XML nodes or by plain strings, and keeps loaded images in a
 * dictionary so that repeated requests return the same Image object. Every overload ends in the
 * four-argument get, which works in this order: pick a key, check the dictionary, load, then
 * store. The key is the "key" attribute, else "src", else "res". Loading uses the resource manager
 * when "res" is given, and otherwise asks the session for "src". getSubImage builds on get to
 * place an image into an ImageList only once. The static Local instance has no session, so it can
 * load only resource images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace AlnoLio
{
    public class BWImageCache
    {
        private BWSession _ses;

        /// <summary>
        /// Caching is on unless the "cache" attribute is present and holds something other than
        /// "yes", compared without regard to case.
        /// </summary>
        public static bool needsCache(XmlNode n)
        {
            return BWSysUtils.equalsIgnoreCase(XMLUtils.getAttrVal(n, "cache", "yes"), "yes");
        }

        /// <summary>
        /// Maps each cache key to its loaded image; an entry is added only after a lookup for that
        /// key has just missed.
        /// </summary>
        private Dictionary<String, Image> ImgDict = new Dictionary<string, Image>();

        public BWImageCache(BWSession s)
        {
            _ses = s;
        }


        public void clear()
        {
            ImgDict.Clear();
        }


        /// <summary>
        /// Same key rule as the four-argument get: for &lt;img src="a.png"/&gt; with no key
        /// attribute, the key is "a.png".
        /// </summary>
        public string getKey(XmlNode nImg)
        {
            string key = XMLUtils.getAttrVal(nImg, "key");
            string src = XMLUtils.getAttrVal(nImg, "src");
            string res = XMLUtils.getAttrVal(nImg, "res");
            if (key == null)
                key = src ?? res;
            return key;
        }

        public Image get(XmlNode nImg)
        {
            string key = XMLUtils.getAttrVal(nImg, "key");
            string src = XMLUtils.getAttrVal(nImg, "src");
            string res = XMLUtils.getAttrVal(nImg, "res");
            bool cache = needsCache(nImg);

            return get(key, src, res, cache);
        }



        /// <summary>
        /// Returns the ImageList index of the image from the "img" child of nRoot, or -1 when there
        /// is no such child or the image does not load. A null list is created through the ref
        /// parameter; an existing list is first searched by reference so that a cached image is not
        /// added twice.
        /// </summary>
        public int getSubImage(XmlNode nRoot, ref ImageList lst)
        {
            XmlNode nImg = null;
            if(XMLUtils.trySelectNode(nRoot, ref nImg, "img"))
            {
                Image img = get(nImg);
                if(img != null)
                {
                    if (lst == null)
                    {
                        lst = new ImageList();
                    }
                    else
                    {
                        for (int i = 0; i < lst.Images.Count; i++)
                        {
                            if (lst.Images[i] == img)
                                return i;
                        }
                    }
                    lst.Images.Add(img);
                    return lst.Images.Count - 1;
                }
            }
            return -1;
        }

        public Image get(String src)
        {
            return get(src, src, null, true);
        }

        public Image get(String src, bool cache)
        {
            return get(src, src, null, cache);
        }

        public Image get(String key, String src, bool cache)
        {
            return get(key, src, null, cache);
        }

        public Image get(String key, String src, String res, bool cache)
        {
            // With key and src both null, res becomes the key; with all three null there is
            // nothing to look up and null is returned.
            if (key == null)
                key = src ?? res;
            if (key == null)
                return null;
            Image img;
            if (ImgDict.TryGetValue(key, out img))  
                return img;

            // A resource name takes precedence over a source path when both are given.
            if (res != null)
            {
                img = BWResourceManager.getResource<Image>(res);
            }
            else if(src != null)
            {
                // Without a session, as with Local, a src-only request leaves img null.
                if (_ses != null)
                    img = BWSession.getImage(_ses, src, BWImageMap.UnknownImage);
            }

            // The session's fallback image is not stored, so a later request for the same key
            // tries to load again; UseCache turns caching off for all instances.
            if(UseCache && cache && img !=null && ! (img == BWImageMap.UnknownImage))
            {
                ImgDict.Add(key, img);
            }
            return img;
        }

        public static BWImageCache Local = new BWImageCache(null);
        /// <summary>
        /// Read once when the type is initialised, from the "system"/"imagecache" setting, with
        /// true as the default.
        /// </summary>
        public static bool UseCache = BWSubsys.Default.getValue(true, "system", "imagecache");


    }

}

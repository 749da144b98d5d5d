/*
 * Builds and holds the single table of control and decoration tag specs, and caches one
 * XmlSerializer per element type. init merges the base TypeConfig.xml with the registries
 * AssemblyCollector finds, then starts a background thread that prebuilds serializers, while
 * getSerializer builds any missing one on demand under a lock on the same dictionary. Lookups by
 * tag, display name or type walk the lists in order and return the first match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics.Contracts;
using System.Threading;

namespace AlnoLio {
	/// <summary>
	/// Description of BWCtrlTypeRegistry.
	/// </summary>
	/// 
	public class BWCtrlTypeRegistry {
		internal static string WDG_EXT = BWSubsys.Default.getValue("extensions\\widgets", new string[] { "system", "extensions", "widgets" });
		internal static string SER_EXT = BWSubsys.Default.getValue("extensions\\serialization", new string[] { "system", "extensions", "serialization" });
		internal static string PLG_EXT = BWSubsys.Default.getValue("extensions\\plugins", new string[] { "system", "extensions", "plugins" });
		internal static string REG_FILE = "TypeConfig.xml";                                          
		internal static Type BASE_REG_TYPE = typeof(BWPortlet);
		internal static string BASE_REG_FIELD = "_control";

		public static string getCallingPath(string path) {
			// A rooted path is returned unchanged, and a null or empty path yields the calling
			// path alone. For example, calling path C:\app with extensions\widgets gives
			// C:\app\extensions\widgets, after which backslashes are swapped for the platform
			// separator.
			if(Path.IsPathRooted(path)) return path;
			string s = BWRuntime.CallingPath;
			if(!String.IsNullOrEmpty(path)) s = s + "\\" + path;
			return s.Replace('\\', Path.DirectorySeparatorChar);
		} 

		static BWCtrlTypeRegistry _inst = null;

		public static void init() {
			if(_inst == null) {
				_inst = new BWCtrlTypeRegistry();

				BWAssemblyManager.install();
				BWCtrlRegistry.init();

				List<BWCtrlRegistry> regs = new List<BWCtrlRegistry>();
				// The base table is added first, so on duplicate tags or display names its entries
				// win over extension entries in the first-match lookups.
				regs.Add(BWCtrlRegistry.deserialize(REG_FILE));

				AssemblyCollector.collectRegistries(regs);

				foreach(var cReg in regs) {
					_inst.ctrlTypes.AddRange(cReg.ctrltypeset);
					_inst.decoTypes.AddRange(cReg.decotypeset);
				}
				_inst.preloadSerializers();
			}
		}

		public static BWCtrlTypeRegistry Instance {
			get { if(_inst == null) init(); return _inst; }
		}

		public List<BWCtrlSpec> ctrlTypes = new List<BWCtrlSpec>();
		public List<BWDecoSpec> decoTypes = new List<BWDecoSpec>();

		public XmlAttributeOverrides XmlOverrides {
			get { return _ovr; }
		}

		XmlAttributeOverrides _ovr = new XmlAttributeOverrides();
		public Dictionary<Type, XmlSerializer> _serializeDict = new Dictionary<Type, XmlSerializer>();
		
		public static XmlSerializer createPreSerializer(Type t, XmlAttributeOverrides o) {
			try {
				// Looks for a pregenerated serializer class named after the type in the
				// AlnoLio.XmlSerializers assembly. On any failure one is built at runtime, and
				// only that path uses the overrides.
				var r = Activator.CreateInstance("AlnoLio.XmlSerializers", "Microsoft.Xml.Serialization.GeneratedAssembly."+t.Name+"Serializer");
				return (XmlSerializer)r.Unwrap();
			} catch(Exception) {
				if(o != null) return new XmlSerializer(t, o);
				return new XmlSerializer(t);
			}
		}
	
		public static XmlSerializer createSerializer(Type t, XmlAttributeOverrides o) {
			XmlSerializer s = null;
			if(o != null) {
				s = new XmlSerializer(t, o);
			} else {
				s = new XmlSerializer(t);
			}
			return s;
		}
		
		private void registerTypeSer(Type t, XmlSerializer s) {
			lock(_serializeDict) {
				// The first serializer registered for a type is kept, which also stops Add from
				// throwing when getSerializer got there first.
				if(!_serializeDict.ContainsKey(t)) _serializeDict.Add(t, s);
			}
		}
		
		internal void preloadSerializers() {
			// Runs on its own thread so startup does not wait for serializer generation. The
			// unlocked ContainsKey below only skips work, because registerTypeSer rechecks under
			// the lock.
			new Thread(() =>
			{
				// create cached serializer
				foreach(var cSpec in ctrlTypes) {
					Type t = cSpec.getElemType();
					if (t == null)
					{
						// A spec whose class the named assembly does not contain is reported to
						// the user and gets no serializer.
						BWUIUtils.notifyError("Fehler bei der Widget-Extension Registrierung",
							$"'{cSpec.xmlname}' aus assembly '{cSpec.getElemAssembly()}' nicht verfügbar");
					}
					else
					{
						if (!_serializeDict.ContainsKey(t))
						{
							var rat = new XmlRootAttribute(cSpec.xmlname);
							rat.Namespace = BWXmlNamespace.EXTENDED_HTML;
							rat.IsNullable = true;
							XmlSerializer s = new XmlSerializer(t, rat);
							registerTypeSer(t, s);
						}
					}
				}
				foreach(var cSpec in decoTypes) {
					Type t = cSpec.getElemType();
					if (t == null)
					{
						BWUIUtils.notifyError("Fehler bei der Widget-Extension Registrierung",
							$"'{cSpec.xmlname}' aus assembly '{cSpec.getElemAssembly()}' nicht verfügbar");
					}
					else
					{
						if (!_serializeDict.ContainsKey(t))
						{
							var rat = new XmlRootAttribute(cSpec.xmlname);
							rat.Namespace = BWXmlNamespace.EXTENDED_HTML;
							rat.IsNullable = true;
							XmlSerializer s = new XmlSerializer(t, rat);
							registerTypeSer(t, s);
						}
					}
				}
			}).Start();

		}
		
		public XmlSerializer getSerializer(Type t) {
			XmlSerializer s;
			lock(_serializeDict) {
				if(!_serializeDict.TryGetValue(t, out s)) {
					XmlRootAttribute r = null;
					BWElemSpec es = byBWType(t);
					if(es != null)
					{
						r = new XmlRootAttribute(es.xmlname);
						r.Namespace = BWXmlNamespace.EXTENDED_HTML;
						r.IsNullable = true;
					}
					// With no spec for the type, r stays null and the serializer uses the type's
					// own root element; the result is cached either way.
					s = new XmlSerializer(t, r);
					_serializeDict.Add(t, s);
				}
			}
			return s;
		}

		public XmlSerializer checkSerializer(Type t) {
			XmlSerializer s;
			// Lookup only: returns null instead of building a serializer when the type has none
			// yet.
			_serializeDict.TryGetValue(t, out s);
			return s;
		}

		public XmlSerializer getSerializer(string xmlname) {
			// byXmlName returns a spec, so this goes through the spec overload and yields null for
			// an unknown tag.
			return getSerializer(byXmlName(xmlname));
		}

		public XmlSerializer getSerializer(BWElemSpec es) {
			return es != null ? getSerializer(es.getElemType()) : null;
		}

		public BWCtrl create(string displayName) {
			foreach(var s in ctrlTypes) {
				if(BWSysUtils.equalsIgnoreCase(s.displayname, displayName)) {
					return s.createCtrl();
				}
			}
			return null;
		}

		public BWElemSpec byXmlName(string name) {
			foreach(var s in ctrlTypes) {
				if(BWSysUtils.equalsIgnoreCase(s.xmlname, name)) {
					return s;
				}
			}
			// Controls are searched before decorations, so a control wins when both use the same
			// tag.
			foreach(var s in decoTypes) {
				if(BWSysUtils.equalsIgnoreCase(s.xmlname, name)) {
					return s;
				}
			}
			return null;
		}
		
		public BWElemSpec byBWType(Type t) {
			// Matched on namespace plus simple name, e.g. AlnoLio.Foo, compared case-insensitively
			// against each spec's type string.
			string fq_name = t.Namespace+"."+t.Name;
			foreach(var s in ctrlTypes) {
				if(BWSysUtils.equalsIgnoreCase(s.type, fq_name)) {
					return s;
				}
			}
			foreach(var s in decoTypes) {
				if(BWSysUtils.equalsIgnoreCase(s.type, fq_name)) {
					return s;
				}
			}
			return null;
		}
		
		public int indexOf(BWElemSpec s) {
			if(s is BWCtrlSpec) return ctrlTypes.IndexOf(s as BWCtrlSpec);
			else if(s is BWDecoSpec) return decoTypes.IndexOf(s as BWDecoSpec);
			return -1;
		}
	}
}

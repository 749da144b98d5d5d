/*
 * Maps key combinations to callbacks in one static table that the static constructor fills and
 * process consults. Built-in tool toggles take their keys from the system/hotkeys section of the
 * subsystem configuration or fall back to defaults, and tools listed in that section follow.
 * Screenshot and cache clearing register only when configured. Path copying, field help, page
 * switching and F7/F8 are registered unconditionally. addEntry keeps the first entry for each key,
 * so registration order settles conflicts. process looks up the pressed key and reports whether
 * its callback handled it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;

namespace AlnoLio
{
  /// <summary>
  /// Links a key to a command name and a callback. The key can be changed later by mutateKey.
  /// </summary>
  public class BWHotKeyEntry
  {
    internal Keys _key;
    internal string _cmd;
    internal BWHotKeyDelegate _callback;

    public BWHotKeyEntry(Keys key, string cmd, BWHotKeyDelegate cb)
    {
      _key = key;
      _cmd = cmd;
      _callback = cb;
    }
  }

  public class BWHotKeyHook
  {
    static Dictionary<Keys, BWHotKeyEntry> CtrlSysCommands;
    /// <summary>
    /// Default tool keys are Shift+F3 for the console, F2 for the recorder, F4 for the logger and
    /// F9 for the profile console. Each is replaced by a configured key that parses to something
    /// other than None.
    /// </summary>
    static BWHotKeyHook()
    {
      CtrlSysCommands = new Dictionary<Keys, BWHotKeyEntry>();
      Keys k;
      if (!handlesGlobalAction("clientconsole", out k))
        k = Keys.Shift | Keys.F3;
      addTool(k, "DebugConsole", "BWClientConsole");
      if (!handlesGlobalAction("uirecorder", out k))
        k = Keys.F2;
      addTool(k, "UIRecorder", "BWUIRecorder");
      if (!handlesGlobalAction("clientlogger", out k))
        k = Keys.F4;
      addTool(k, "ClientLogger", "BWClientLogger");
      if (!handlesGlobalAction("profileconsole", out k))
        k = Keys.F9;
      addTool(k, "ProfileConsole", "BWProfileConsole");
      // Configured tools come after the built-ins, so a configured tool whose key is already taken
      // is dropped by addEntry.
      initTools();

      if (handlesGlobalAction("screenshot", out k))
      {
        addEntry(new BWHotKeyEntry(k, "ScreenShot", delegate(Control root, Control c) { BWRenderUtils.screenShot(root); return true; }));
      }
      if (handlesGlobalAction("clearcache", out k))
      {
        addEntry(new BWHotKeyEntry(k, "ClearCache", delegate(Control root, Control c) { BWBrowserUtils.clearCache(); return true; }));
      }
      // This overload always returns true, so PathID is registered with Ctrl+P when no key is
      // configured.
      if (handlesGlobalAction("pathid", out k, Keys.Control | Keys.P))
      {
        addEntry(new BWHotKeyEntry(k, "PathID", delegate(Control root, Control c)
          {
            Control activeCtrl = null;
            BWSysUtils.getActiveControl(root, ref activeCtrl);
            if (activeCtrl != null && activeCtrl.Tag is BWCtrl)
            {
              string path = String.Empty;
              // Walks from the focused control's element up through WeakParent, putting each Id in
              // front. The loop stops at the element that has no parent, so the root's Id is left
              // out. Example: root > form "f" > field "name" gives "f.name".
              for (BWElement e = activeCtrl.Tag as BWCtrl; e.WeakParent != null; e = e.WeakParent)
              {
                if (!String.IsNullOrEmpty(path))
                  path = String.Format("{0}.{1}", e.Id, path);
                else
                  path = e.Id;
              }
              if (!String.IsNullOrEmpty(path))
                Clipboard.SetText(path);
            }
            return true;
          }));
      }
      addEntry(new BWHotKeyEntry(Keys.F1, "FieldHelp", delegate(Control root, Control c)
      {
        // c is the focused control, and its Tag leads back to its BWCtrl element.
        BWCtrl focus = c != null ? c.Tag as BWCtrl : null;
        if (focus != null && !String.IsNullOrEmpty(focus.HelpId))
        {
          string path = focus.HelpId;
          BWHelpManager.Default.showHelp(c, path, true);
          return true;
        }
        // Returning false leaves F1 unhandled when the focused element has no help id.
        return false;
      }));
      addEntry(new BWHotKeyEntry(Keys.Shift | Keys.Control | Keys.P, 
        "PageSwitch", delegate(Control root, Control c)
        {
          BWController ctr = (BWController)BWController._globalDict["MainController"];
          BWPrcInfo prc = ctr.MainSession.CurrentProc;
          // A modal popup is left open; any other current process is asked to close.
          if (prc != null && !prc.isModalPopup())
          {
            prc.closeRequest(ctr);
          }
          return true;
        }));
      addEntry(createFuncKeyEntry(Keys.F7));
      addEntry(createFuncKeyEntry(Keys.F8));
    }

    /// <summary>
    /// The command name is "PrcAction" plus the key's enum name, so Keys.F7 gives "PrcActionF7"
    /// with argument "F7". A focused element with an Id gets a handleFuncKey command in its own
    /// session, carrying that Id. Otherwise the command goes to the main controller's current
    /// session with an empty Id, and nothing is posted when there is no session.
    /// </summary>
    private static BWHotKeyEntry createFuncKeyEntry(Keys k)
    {
      string ks = Enum.GetName(typeof(Keys), k);
      string key = "PrcAction" + ks;
      return new BWHotKeyEntry(k, key, delegate(Control root, Control c)
      {
        BWCtrl focus = c != null ? c.Tag as BWCtrl : null;
        if (focus != null && !String.IsNullOrEmpty(focus.Id))
        {
          focus.Session.postCmd(new BWCmdEntry(focus.Session, focus, key, "handleFuncKey", 0, BWCmdEntry.CmdMode.User, BWCmdEntry.EntryMode.consolidated,
            ks, focus.Id));
        }
        else
        {
          BWController ctr = (BWController)BWController._globalDict["MainController"];
          BWSession session = ctr.CurrentSession;
          if (session != null)
          {
            session.postCmd(new BWCmdEntry(session, focus, key, "handleFuncKey", 0, BWCmdEntry.CmdMode.User, BWCmdEntry.EntryMode.consolidated,
            ks, ""));
          }
        }

        return true;
      });
    }
    public static void init()
    {
    }

    /// <summary>
    /// Any failure, including a missing node, returns def.
    /// </summary>
    private static Keys lookupHotkey(string key, Keys def)
    {
      try
      {
        return BWAccel.parseAccel(BWSubsys.Default.DocElement.selectNode("system", "hotkeys", key).InnerText.Trim());
      }
      catch (Exception)
      {
        return def;
      }
    }
    /// <summary>
    /// Returns true only when the hotkeys node for key exists and parses to a key other than None.
    /// Parse errors are swallowed and give None.
    /// </summary>
    public static bool handlesGlobalAction(string key, out Keys k)
    {
      try
      {
        XmlNode n = BWSubsys.Default.DocElement.selectNode("system", "hotkeys", key);
        if (n != null)
        {
          k = BWAccel.parseAccel(n.InnerText.Trim());
          return k != Keys.None;
        }
      }
      catch (Exception) { }
      k = Keys.None;
      return false;
    }
    public static bool handlesGlobalAction(string key, out Keys k, Keys def)
    {
      if (!handlesGlobalAction(key, out k)) k = def;
      return true;
    }

    /// <summary>
    /// Holds a lock on the subsystem object while reading the tool nodes. Each node needs key, name
    /// and module attributes.
    /// </summary>
    private static void initTools()
    {
      lock (BWSubsys.Default)
      {
        if (BWSubsys.Default.DocElement != null)
        {
          foreach (XmlElement node in BWSubsys.Default.DocElement.selectNodes("system", "hotkeys", "tool"))
          {
            addTool(BWAccel.parseAccel(node.Attributes["key"].Value.Trim()),
              node.Attributes["name"].Value.Trim(),
              node.Attributes["module"].Value.Trim());
          }
        }
      }
    }

    private static void addTool(Keys kh, string name, string asmName)
    {
      addEntry(new BWHotKeyEntry(kh, name,
        delegate(Control root, Control c)
        {
          return toggleTool(asmName) != null;
        }));
    }
    /// <summary>
    /// In a merged executable the tool types sit in the entry assembly; otherwise the assembly
    /// named asmName is loaded. The type asmName.View must offer a static toggle or, failing that,
    /// a startWithController that receives the main controller. Any failure is logged and returns
    /// null, and addTool's callback reports null as unhandled.
    /// </summary>
    public static object toggleTool(string asmName)
    {
      try
      {
        Assembly asm;
        if (BWRuntime.IsMergedExe)
        {
          asm = Assembly.GetEntryAssembly();
        }
        else
        {
          AssemblyName name = new AssemblyName();
          name.Name = asmName;
          asm = Assembly.Load(name);
        }
        if (asm != null)
        {
          Type t = asm.GetType(asmName + ".View");
          MethodInfo m = t.GetMethod("toggle");
          if (m != null)
            return m.Invoke(null, null);
          else
          {
            m = t.GetMethod("startWithController");
            if (m != null)
              return m.Invoke(null, new object[] { BWController._globalDict["MainController"] });
          }
        }
        return null;
      }
      catch (Exception e)
      {
        BWLog.error("tool not found: " + asmName, e);
        return null;
      }
    }
    /// <summary>
    /// The first registration wins; a later entry with the same key is ignored.
    /// </summary>
    public static void addEntry(BWHotKeyEntry e)
    {
      if (!CtrlSysCommands.ContainsKey(e._key))
      {
        CtrlSysCommands.Add(e._key, e);
      }
    }
    /// <summary>
    /// Moves an existing entry to kNew. Returns false when no entry uses kOld.
    /// </summary>
    public static bool mutateKey(Keys kOld, Keys kNew)
    {
      if (CtrlSysCommands.ContainsKey(kOld))
      {
        BWHotKeyEntry entry;
        if (CtrlSysCommands.TryGetValue(kOld, out entry))
        {
          CtrlSysCommands.Remove(entry._key);
          entry._key = kNew;
          CtrlSysCommands.Add(entry._key, entry);
          return true;
        }
      }
      return false;
    }
    private static bool processSysCmd(Control root, Control c, BWHotKeyEntry entry)
    {
      if (entry._callback != null && entry._callback.Invoke(root, c))
        return true;
      return false;
    }

    /// <summary>
    /// Matches the exact key combination, modifiers included. Returns true only when an entry
    /// exists and its callback returns true.
    /// </summary>
    public static bool process(Control root, Control c, Keys k)
    {
      BWHotKeyEntry entry;
      if (CtrlSysCommands.TryGetValue(k, out entry))
      {
        if (processSysCmd(root, c, entry))
          return true;
      }
      return false;
    }
  }
}

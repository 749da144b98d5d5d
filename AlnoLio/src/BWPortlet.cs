using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// eHTML ui:portlet component
	/// </summary>
	[XmlRoot("portlet", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false)]
    [XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="portlet")]
	public class BWPortlet : BWCompound, BDomContainer
	{
        #region static members

        public static event PortletCreatedHandler OnPortletCreated;

        public static event PortletDestroyedHandler OnPortletDestroyed; 
        #endregion
        #region serializable properties

        [XmlAnyElement("toolstrip", Namespace = BWXmlNamespace.EXTENDED_HTML)]
        public XmlNode toolstrip;

        [XmlIgnore]
        public BWPortal portal;

        [XmlIgnore]
        internal XmlNode _dom;

		private bool _titlebar = true;
		/// <summary>
		/// Gets or sets whether the caption is visible on the view.
		/// </summary>
		[XmlAttribute("titlebar", DataType = "boolean")]
		[DefaultValue(true)]
		public bool Titlebar
		{
			get
			{
				return this._titlebar;
			}
			set
			{
				this._titlebar = value;
			}
		}

        /// <summary>
        /// Gets or sets the textual information displayed on the view caption of 
        /// form.
        /// </summary>
        [Description("portlet title")]
        [Category("Common")]
        [DefaultValue("None")]
        [XmlAttribute("title")]
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
                if (this._ctrl != null)
					this._ctrl.Text = value;
            }
        }

        /// <summary>
        /// Gets/sets a Image source.
        /// </summary>
        [Description("portlet background image")]
        [Category("Common")]
        [DefaultValue("None")]
        [XmlAttribute("bgimgsrc")]
        public string BackgroundImageSource
        {
            get
            {
                return this._bgImgSrc;
            }
            set
            {
                this._bgImgSrc = value;
                if (this._ctrl != null)
                    this._ctrl.Text = value;
            }
        }

        /// <summary>
        /// Gets/sets a portlet viewport address which supported types of events 
        /// can open here. Comma-separated list used to map more then one.
        /// </summary>
        [Description("portlet viewport")]
        [Category("Common")]
        [DefaultValue("None")]
        [XmlAttribute("target")]
        public string Target
        {
            get
            {
                return _target;
            }
            set
            {
                this._target = value;
            }
        }

        /// <summary>
        /// Splits targetting values.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string[] Targets
        {
            get
            {
                // A null target gives an empty array; a value without commas gives a one-element
                // array.
                if (_target == null)
                    return new string[0];
                if (_target.IndexOf(',') > -1)
                    return _target.Split(',');
                return new string[] { _target };
            }
        }

        /// <summary>
        /// Gets or sets the text used for XML storage only.
        /// Do not use in property grids!
        /// </summary>
        [Browsable(false)]
        [XmlAttribute("vstate", DataType = "string")]
        public string StateString
        {
			get
			{
				// Normal returns null, so XmlSerializer omits the vstate attribute and the default
				// state is never written.
				return (this.viewState != ViewState.normal) ? this.viewState.ToString() : null;
			}
			set
			{
                // Parsing ignores case, so "MAX" gives ViewState.max. An unknown name throws
                // ArgumentException and null throws ArgumentNullException.
                this.viewState = (ViewState) Enum.Parse(typeof(ViewState), value, true);
			}
        }

		/// <summary>
		/// Gets or sets the View state.
		/// Mostly, this value uses ot a size type developer can choose between: 
		/// maximized and minimized size.
		/// </summary>
		[Description("portlet state")]
		[Category("Common")]
		[DefaultValue(ViewState.normal)]
		[XmlIgnore]
		public ViewState VState
		{
			get
			{
				return this.viewState;
			}
			set
			{
				this.viewState = value;
				// The title bar's size button and the kept layout follow every change of state.
				BWPortletFrame f = this._ctrl as BWPortletFrame;
				if (f != null && f._toolbar != null) f._toolbar.syncSizeButton();
				if (this.portal != null) this.portal.storeLayout();
			}
		}
		
		private int _viewPos = 0;
		/// <summary>
		/// Gets or sets the View position.
		/// Mostly, this value uses in rectangular type layouts,
		/// each view has own cell without one of dimensions.
		/// </summary>
		[Description("portlet weight position")]
		[Category("Common")]
		[XmlAttribute("position", DataType = "int")]
		[DefaultValue(0)]
		public int ViewPos
		{
			get {
				return this._viewPos;
			}
			set {
				this._viewPos = value;
			}
		}

        /// <summary>
        /// Gets or sets the dynamic application lines around of the view, determines
        /// the distance when resize events take action.
        /// </summary>
        [Description("SnapLine margins")]
        [Category("Common")]
        [XmlIgnore]
        public Padding SnapLines
        {
            get
            {
                // The getter also writes the shared default into this control's Margin, and it
                // needs _ctrl to be set. The setter changes BWUIUtils.DefSnapMargins for every
                // user of that value.
                return _ctrl.Margin = BWUIUtils.DefSnapMargins;
            }
            set
            {
                BWUIUtils.DefSnapMargins = value;
            }
        }

        /// <summary>
        /// Gets or sets the text used for XML storage only.
        /// Do not use in property grids!
        /// </summary>
        [Browsable(false)]
        [XmlAttribute("mode", DataType="string")]
        public string ModeString
        {
			get
			{
				// Works the same way as StateString: normal is not written, and the setter parses
				// names without regard to case.
				return (this.viewMode != ViewMode.normal) ? this.viewMode.ToString() : null;
			}
			set
			{
                this.viewMode = (ViewMode) Enum.Parse(typeof(ViewMode), value, true);
			}
        }

        /// <summary>
        /// Gets or sets the View mode.
        /// This value contols resize state when frame is under focus.
        /// </summary>
        [Description("portlet mode")]
        [Category("Common")]
        [DefaultValue(ViewMode.normal)]
        [XmlIgnore]
        public ViewMode Mode
        {
			get
			{
				return this.viewMode;
			}
			set
			{
				this.viewMode = value;
			}
        }

        /// <summary>
        /// Gets or sets the <see cref="Size"/> of the portlet.
        /// This property not equal to the <see cref="Size"/> of 
        /// the <see cref="PortletFrame"/> control container.
        /// </summary>
        [Description("portlet size")]
        [Category("Common")]
        [DefaultValue("None")]
        [XmlIgnore]
        public System.Drawing.Size Size
        {
			get {
				if (this._ctrl != null)
					return this._ctrl.Size;
				// Before the frame exists, the size comes from the width and height attributes
				// with no bounding limit.
				return this.bSz.getSize(int.MaxValue, int.MaxValue);
			}
			set {
				// The size is stored in bSz even when no control exists yet, so it still takes
				// effect for layout after the frame is created.
				this.bSz.setSize(value);
				if (this._ctrl != null)
					this._ctrl.Size = value;
			}
        }

        /// <summary>
        /// Gets or sets a IDL value of width.
        /// </summary>
        [Browsable(false)]
        [XmlAttribute("width")]
        public string Width
        {
			get {
				return this.bSz.width;
			}
			set {
				this.bSz.setWidth(value);
			}
        }

        /// <summary>
        /// Gets or sets a IDL value of height.
        /// </summary>
        [Browsable(false)]
        [XmlAttribute("height")]
        public string Height
        {
			get {
				return this.bSz.height;
			}
			set {
				this.bSz.setHeight(value);
			}
        }

        /// <summary>
        /// Tests this instance to see fixed <see cref="Size"/> properties.
        /// </summary>
        /// <returns></returns>
        public bool hasFixedSize()
        {
            return bSz.hasFixedSize();
        }

        #endregion
        #region extended xmlattributes
        
        internal string _bgImgSrc = null;

		/// <summary>
		/// Process reference
		/// </summary>
		[XmlAttribute("pid", DataType="int")]
		[DefaultValue(-1)]
		public int Pid = -1;
			
		private ViewState viewState = ViewState.normal;
		/// <summary>
		/// Defines the User View states.
		/// </summary>
		[XmlType(IncludeInSchema=false)]
		public enum ViewState
		{
			normal = 0,
			min = 1,
			max = 2
		}
		
		/// <summary>
		/// Defines the View mode states.
		/// </summary>
		[XmlType(IncludeInSchema=false)]
		public enum ViewMode
		{
			normal = 0,
			sticky = 1,
		}
		
		/// <summary>
		/// Defines the portlet extended features.
		/// </summary>
		[XmlType(IncludeInSchema=false)]
		public enum ViewExtensions
		{
			closeable = 0,
			reloadable = 1,
		}

        [Browsable(false)]
        [XmlIgnore]
        public BWSize bSz = new BWSize();

		private string _title = null;

		private ViewMode viewMode = ViewMode.normal;

        /// <summary>
        /// Keyword cache...
        /// </summary>
        [XmlAttribute("hprc", DataType = "int")]
        public int _hprc = -1;

        /// <summary>
        /// After is built reorientates the content view
        /// </summary>
        [XmlAttribute("updateExisting", DataType = "boolean")]
        public bool updateExisting = false;

        private string _target;
        #endregion
        #region BWCompound impl.
        /// <summary>
        /// Gets the best possible size to display the control withing the view,
        /// which is very important when the panel elements fights with a limited space. 
        /// </summary>
        /// <param name="height">The highest size for the parent container.</param>
        /// <param name="frame">The height of the content frame.</param>
        /// <returns>
        /// The height <see cref="int"/> value.
        /// </returns>
        public int getPreferredHeight(int height, int maxHeight, BWPortletDeco pd)
        {
            switch(viewState)
            {
				// Maximized takes all the space offered. Minimized collapses to the caption
				// height, or to 0 without a titlebar. Only normal asks bSz for a height bounded by
				// maxHeight.
				case ViewState.max: return height;
                case ViewState.min: 
                    return this.Titlebar ? pd.minHeight : 0;
            }

            return this.bSz.getHeight(maxHeight);
        }
        
        /// <summary>
        /// Gets the minimum size.
        /// </summary>
        /// <returns></returns>
        public int getMinimumHeight(BWPortletDeco pd)
        {
            // Without a titlebar a portlet can collapse to zero height.
            if (!Titlebar)
                return 0;
            return pd.minHeight;
        }

        /// <summary>
        /// Gets a effective Property value for this view.
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public override object getProperty(string prop)
        {
            return BWSysUtils.getProperty(prop, new object[] { this, this.getView() });
        }

        /// <summary>
        /// Sets a effective Property value for this view.
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public override BWElement setProperty(string prop, object val)
        {
            BWSysUtils.setProperty(
                prop, val,
                new object[] { this, this.getView() }
                );
                return this;
        }

        /// <summary>
        /// Process focus, scroll, and marquee events.
        /// Omitting a XMLOUT to the console clients.
        /// </summary>
        /// <param name="evt"></param>
        /// <returns></returns>
        protected override bool passComBusy(BWEvent evt)
        {
            // pinitportlet returns true without consulting the base implementation.
            if (BWSysUtils.equalsIgnoreCase(evt.Name, "pinitportlet"))
            {
                return true;
            }

            return base.passComBusy(evt);
        }
        #endregion
        #region BaseAction IMPL.
        /// <summary>
        /// Sets the portlet properties within dynamic environment
        /// as callbacks and actions.
        /// </summary>
        public void cmd_setTitle(XmlNode cmd, XmlNodeList cmdArgs)
        {
            // Assigning through Title also pushes the trimmed text onto the frame's caption.
            this.Title = XMLUtils.selectNode(cmd, new string[] { "title" }).InnerText.Trim();
        }

        /// <summary>
        /// Sets the lock state of busy event control.
        /// This method can change interface state before
        /// component Dispose context.
        /// </summary>
        public void cmd_setBusyLock(XmlNode cmd, XmlNodeList cmdArgs)
        {
            this.setBusyLock(true);
        }

        /// <summary>
        /// Releases the lock state of busy event control.
        /// This method can change interface state before
        /// component Dispose context.
        /// </summary>
        public void cmd_releaseBusyLock(XmlNode cmd, XmlNodeList cmdArgs)
        {
            this.setBusyLock(false);
        }
        
        /// <summary>
        /// Reverts the maximized form into the normal viewstate.
        /// </summary>
        public void cmd_minimize(XmlNode cmd, XmlNodeList cmdArgs)
        {
            this.getFrame().minimizeView();
        }

        /// <summary>
        /// Increases the state of this view to the maximized screen state.
        /// </summary>
        public void cmd_maximize(XmlNode cmd, XmlNodeList cmdArgs)
        {
            this.getFrame().maximizeView();
        }

        /// <summary>
        /// Notifies the client that the component is about to close and
        /// initial dispose process begins.
        /// </summary>
        public void cmd_close(XmlNode cmd, XmlNodeList cmdArgs)
        {
            this.dispose(true);
        }

		/// <summary>
		/// &lt;cmd name="setBarMenu"&gt;&lt;toolstrip&gt;...&lt;/toolstrip&gt;&lt;/cmd&gt;: the title bar is built again
		/// from the new toolstrip (system buttons, perspectives menu, user items).
		/// </summary>
		public void cmd_setBarMenu(XmlNode cmd, XmlNodeList cmdArgs)
		{
			XmlNode ts = XMLUtils.selectNode(cmd, "toolstrip");
			if (ts == null || this.portal == null) return;
			this.toolstrip = ts;
			this.onConfigChanged(this.portal.portletDeco);
		}

        #endregion
        #region BaseComponent impl.

        /// <summary>
        /// Creates the UI container.
        /// </summary>
        /// <param name="visible"></param>
        /// <param name="idx"></param>
        public Control createControl(BWPortal container, bool visible, int idx)
        {
            // The portal has to be assigned first, because initStyle reads portal.portletDeco and
            // returns early when no portal is set.
            this.portal = container;

            BWPortletFrame child = new BWPortletFrame(this);
            
			if (!visible)
				child.Visible = false;

            var ctx = new CreateContext(this, child.client, true,
                container._dialog.Session);

            //subcontrol layout
            this.preInitialize(ctx, child);

            container.registerPortlet(this, child, idx);
            
            this.initStyle(true);
            this.createChildren(ctx);

            ctx.applyControls();

            // Copying the handler to a local keeps an unsubscribe on another thread from nulling
            // it between the check and the call.
            PortletCreatedHandler handler = OnPortletCreated;
            if (handler != null)
                handler(this);

            // The created event fires after the children are built and their controls applied, so
            // handlers see a complete portlet.
            this.registerChildHandler(child.client);
            return child;
        }

        public override void dispose(bool full)
        {
            // The destroyed event is raised before the references below are cleared, so handlers
            // can still reach the portal and the DOM.
            PortletDestroyedHandler handler = OnPortletDestroyed;
            if (handler != null)
                handler(this);

            this.WeakParent = null;
            this.portal = null;
            this.toolstrip = null;
            this._dom = null;
            base.dispose(full);
        }

        public override Type getCtrlType(ClientMode mode)
        {
			switch(mode)
			{
				case ClientMode.baseline: break;
			}
			
			return base.getCtrlType(mode);
		}
		
        /// <summary>
        /// Pre-content sub component initializing routine, 
        /// create all <see cref="BWPortletFrame"/> sub controls.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parent">
        /// A Portlet Frame instance reference.
        /// </param>
        public override void preInitialize(CreateContext ctx, Control c)
        {
        }

        /// <summary>
        /// Associates the GUI piece with DOM node information.
        /// </summary>
        /// <param name="dom"></param>
        public void setDOM(XmlNode dom)
        {
            this._dom = dom;
        }

        /// <summary>
        /// Selects a eHTML tag (DOM NODE).
        /// </summary>
        /// <param name="id">
        /// Tag unique identifier. 
        /// </param>
        /// <returns>
        /// The <see cref="XmlNode"/> reference.
        /// </returns>
        public XmlNode getDomElement(string id)
        {
            XmlNode dom = this._dom;
            // Without its own DOM, the portlet searches its dialog's DOM. It returns null when
            // neither DOM exists.
            if( dom == null) {
                if( this.Dialog != null)
                    dom = this.Dialog._dom;
	        }

            XmlNode comp = null;
            if (dom != null)
                XMLUtils.traverseNode(
                    dom, delegate(XmlNode n)
                    {
                        // id must not be null when a DOM is present. Nodes without an id attribute
                        // compare as string.Empty.
                        if (id.Equals(XMLUtils.getAttrVal(n, "id", string.Empty)))
                        {
                            comp = n;
                            return true;
                        }
                        return false;
                    }
                );

            return comp;
        }
        
        /// <summary>
        /// Initializes the component events.
        /// </summary>
        public override void initEvents()
        {
            base.initEvents();
            this.supportedEvents.Add(new BWEvent("pinitportlet"));
        }
		
        /// <summary>
        /// Implements the visual feature changes.
        /// </summary>
        public override bool initStyle(bool doApply)
        {
            bool result = base.initStyle(doApply);
            Control c = this._ctrl;
            
			// An explicit style is applied first. The deco defaults below fill only the colors the
			// style leaves as Color.Empty.
			if (this._style != null) {
            	this._style.applyTo(c);
            	result = true;
            }
            
			var portal = this.portal;
			if (portal == null)
				return result;

			var pd = portal.portletDeco;
			if (this._style == null || this._style.Background == Color.Empty) {
				var def = pd.DEF_BACKGROUND;
				// Only a SolidBrush has a single color to copy. Any other brush leaves the
				// control's color unchanged.
				if (def != null && def is SolidBrush) {
					c.BackColor = ((SolidBrush)def).Color;
				}
			}
			if (this._style == null || this._style.Foreground == Color.Empty) {
				var def = pd.DEF_FOREGROUND;
				if (def != null && def is SolidBrush)
					c.ForeColor = ((SolidBrush)def).Color;
			}
			return result;
        }

        /// <summary>
        /// Retrieves the inner client UI container for the View control.
        /// </summary>
        /// <returns>
        /// The <see cref="Control"/> reference.
        /// </returns>
        protected override Control getContainer()
        {
            // This is null whenever the control is not a BWPortletFrame.
            if(_ctrl is BWPortletFrame)
                return ((BWPortletFrame)_ctrl).client;
            return null;
        }

		/// <summary>
		/// Sets the new layout for the portlet.
		/// </summary>
		/// <param name="pd"></param>
		public void onConfigChanged(BWPortletDeco pd)
		{
			getFrame().onConfigChanged(pd);
		}

        /// <summary>
        /// Sets focus to the parent <see cref="PortletFrame"/> frame instance
        /// and all relative UI components.
        /// </summary>
        /// <param name="pid"></param>
		public void setActiveProcess(int pid)
		{
			// The call is forwarded only when the pid matches this portlet's Pid.
			if(pid == this.Pid) {
                this.getFrame().setActiveProcess(pid);
			}
		}
        
		/// <summary>
		/// Retrieves the portlet client area, which can differ from
		/// the actual view size.
		/// </summary>
		/// <returns></returns>
		public override System.Drawing.Size getClientSize()
		{
			//under min/max state default value..
			Size sz = this.getView().ClientSize;
			// A fixed height from bSz replaces the view's client height in every state except min,
			// where the real client size is returned.
			if (this.VState != ViewState.min && bSz.hasFixedHeight()) {
				var def = Size.Empty;
				return bSz.getSize(sz, ref def); 	
			}
			return sz;
		}
		#endregion
        #region PORTLET LOGIC
        private BWPortletFrame getFrame()
        {
            return (BWPortletFrame)_ctrl;
        }
        private BWPortletView getView()
        {
            return getFrame().client;
        }

        #endregion
	}

    #region CONTAINERS

    /// <summary>
    /// Portlet Frame container class.
    /// Implements the basic <see cref="UserControl"/> with the
    /// Panel extended functionality, such as ScrollBars and resizedable.
    /// </summary>
    class BWPortletFrame : UserControl
    {
        /// <summary>
        /// A portlet content area container instance.
        /// </summary>
        public BWPortletView client;

        /// <summary>
        /// A parent portlet instance.
        /// </summary>
        public BWPortlet portlet;

        /// <summary>
        /// A portlet toolstrip instance.
        /// </summary>
        internal BWPtlTBar _toolbar;

        /// <summary>
        /// Applies additional text to the portlet caption.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Setting Text also refreshes the toolbar title label. With no toolbar, nothing
                // else changes.
                base.Text = value;
                this.updateTitle(this._toolbar);
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="BWPortletFrame"/> class.
        /// </summary>
        public BWPortletFrame(BWPortlet p)
        {
            this.portlet = p;
            
            // The toolbar exists only when Titlebar is true at construction time. A later change
            // to Titlebar does not add or remove it.
            if (p.Titlebar)
            {
                this._toolbar = new BWPtlTBar(this);
                // The toolbar is added before the client, so the client follows it in Controls.
                this.Controls.Add(_toolbar);
            }

            this.Name = p.Id;            
          
            //client area
            this.client = new BWPortletView(this);
            this.Controls.Add(this.client);               
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            
            //no background effects
            Form frm = null;

            if (frm != null)
            {
                frm.ResizeEnd += new EventHandler(
                    delegate(object o, EventArgs e)
                    {
                        this.Refresh();
                    });
            }
            else
            {
                // Without double buffering, a resize repaints the whole frame so the border drawn
                // in OnPaint stays correct.
                if (!BWSubsys.DOUBLE_BUFFERED)
                    this.ResizeRedraw = true;
            }
        }
		
		/// <summary>
		/// When the portlet deco has changed, recalculate. 
		/// </summary>
		public void onConfigChanged(BWPortletDeco pd)
		{
            if (_toolbar!=null)
			    _toolbar.onConfigChanged(pd);
			this.Refresh();
		}

        /// <summary>
        /// Layout and calculate the position of visual elements.
        /// </summary>
        /// <param name="levent"></param>
        protected override void OnLayout(LayoutEventArgs levent)
        {
			// Visibility toggles from showChildren skip the bounds work below, and so does
			// base.OnLayout. Only the parent gets the PerformLayout call.
			if ("Visible".Equals(levent.AffectedProperty))
				return ;
				
			if(this.client != null && portlet != null && 
			   portlet.portal != null)
			{				
				var pd = this.portlet.portal.portletDeco;
				
				if(pd != null) {
				
					int x = pd.frameWidth;
					int y = pd.frameWidth;
					int bw = (pd.frameWidth > 1) ? 1 : 0;
					// Worked numbers with frameWidth 3, tbHeight 20 and a 200x150 frame: bw is 1,
					// so w = 200 - 6 - 1 = 193 and h = 150 - 6 - 1 = 143. The toolbar gets (3, 3,
					// 193, 20) and the client gets (3, 23, 193, 123).
					int h = this.Height - 2*pd.frameWidth - bw;
					int w = this.Width - 2*pd.frameWidth - bw;

                    if (this._toolbar != null)
                    {

                        this._toolbar.SetBounds(x, y, w, pd.tbHeight);
                        y += pd.tbHeight;
                        h -= pd.tbHeight;

                    }
					
					this.client.SetBounds(x, y, w, h);
				}
			}

            base.OnLayout(levent);
        }
        
		/// <summary>
		/// Selects a ui component based accroding to specified pid,
		/// if matched sets the focus event on that control.
		/// </summary>
		/// <param name="pid">
		/// A session set by path orig.extend.lastmenu. 
		/// </param>
		public void setActiveProcess(int pid)
		{
			if(this.portlet.Pid == pid) {

			}
			else {

			}
		}

        /// <summary>
        /// A HEADER extended app text, with painted background.
        /// </summary>
        public void updateTitle(ToolStrip strip)
        {
            ToolStripItem item;

            if (this.portlet != null && strip != null)
            {
                // A later call finds the item named "title" and changes only its text.
                item = strip.Items["title"];
                if (item != null)
                    item.Text = this.portlet.Title;

                else
                {
                    var lbl = new ToolStripLabel(this.portlet.Title);
                    // The caption label is created only once, on the first call. Creating it needs
                    // portlet.portal to be set and portletDeco.bTitle to be a SolidBrush, or the
                    // cast throws.
                    lbl.Overflow = ToolStripItemOverflow.Never;
                    lbl.Name = "title";
                    lbl.ForeColor = ((SolidBrush)portlet.portal.portletDeco.bTitle).Color;
                    lbl.Font = portlet.portal.portletDeco.fTitle;
                    strip.Items.Add(lbl);
                }
            }
        }

        private void showChildren(bool b)
        {
            // Layout is suspended so that all the visibility changes produce a single layout pass.
            // Parent must not be null.
            Parent.SuspendLayout();
            foreach (Control c in this.Controls)
            {
                // The toolbar stays visible, so a minimized portlet keeps its caption and can be
                // restored.
                if (c != this._toolbar)
                    c.Visible = b;
            }
            Parent.ResumeLayout(false);
            Parent.PerformLayout();
        }

        /// <summary>
        /// Sets the minimized or maximizaed views to the normal viewstate.
        /// This different than setting this view on top. 
        /// </summary>
        public void restoreView()
		{
			if(this.portlet.VState != BWPortlet.ViewState.normal)
			{
                this.portlet.VState = BWPortlet.ViewState.normal;

				//remove maximized states globally
				foreach (Control c in this.Parent.Controls)
                {
                    if (c is BWPortletFrame && c != this)
                    {
                        var f = (BWPortletFrame)c;
						if(f.portlet.VState == BWPortlet.ViewState.max)
                            f.portlet.VState = BWPortlet.ViewState.normal;
                    }
				}

                showChildren(true);
			}
		}

        /// <summary>
        /// Makes all portlet elements invisible and inactive in the 
        /// client panel. Only the toolbar stays visible.
        /// </summary>
		public void minimizeView()
		{
			if(this.portlet.VState != BWPortlet.ViewState.min)
			{
                this.portlet.VState = BWPortlet.ViewState.min;                

                showChildren(false);
			}
		}

        /// <summary>
        /// Allows this portlet to occupy full portal space by 
        /// making other portlets minimized.
        /// </summary>
		public void maximizeView()
		{
			if(this.portlet.VState != BWPortlet.ViewState.max)
			{
                this.portlet.VState = BWPortlet.ViewState.max;

                //minimize all positioned views instantly
                foreach (Control c in this.Parent.Controls)
                {
                    BWPortletFrame f = c as BWPortletFrame;
                    if (f != null && f != this)
                    {
                        if (f.portlet.VState != BWPortlet.ViewState.min)
                            f.portlet.VState = BWPortlet.ViewState.min;
                    }
                }
                showChildren(true);
            }
		}

		/// <summary>
		/// Paint a border on the portlet.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			this.redrawFrame(e.Graphics);
		}

		/// <summary>
		/// Pens a frame around the windows outline.
		/// Direct rendering on the canvase is trivialy simple,
		/// but more exspensive.
		/// </summary>
		/// <param name="g"></param>
		private void redrawFrame(Graphics g)
		{
            var p = this.portlet;
			if(p == null || p.portal == null)
				return ;

            var pd = p.portal.portletDeco;
			if (pd != null && pd.frameWidth > 0)
			    g.DrawRectangle(pd.pFrame, 0, 0,
			    	        	this.Width - 1, this.Height - 1);
		}
    }
    #endregion
    #region  PORTLET CONTENT

    /// <summary>
    /// Internalizes a <see cref="DBolScriptlet"/> layout, scroll context and styling.
    /// Implements a base view, including dynamic invokation and interactivity processes.
    /// </summary>
    class BWPortletView : UserControl
    {
        #region INIT.
        
        /// <summary>
        /// Creates a portlet View instance.
        /// </summary>
        public BWPortletView(BWPortletFrame fr)
        {
            this.AutoScroll = true;
            this.ResizeRedraw = true;
            this.Name = "view";
            // paintDeco reads the portlet back from Tag.
            this.Tag = fr.portlet;

            
            // The view sets double-buffer styles only when BWSubsys.DOUBLE_BUFFERED is on.
            // Otherwise it keeps the defaults.
            if (BWSubsys.DOUBLE_BUFFERED) {
            	this.SetStyle(
                	ControlStyles.OptimizedDoubleBuffer |
				    ControlStyles.AllPaintingInWmPaint,
				    true);
            	this.DoubleBuffered = true;
			}
        }

        /// <summary>
        /// Paints a <see cref="BWDeco"/> , the
        /// decorative layout of a portlet.
        /// </summary>
        private void paintDeco(PaintEventArgs e)
        {
            var portlet = Tag as BWPortlet;
            if (portlet != null)
            {
                // ToArray copies the sequence, so sorting reorders only the copy. Decorations then
                // paint in the comparer's order, later ones over earlier ones.
                var deco = portlet.getDecoElements().ToArray();
                if (deco.Length > 0)
                {
                    BWDeco.Comparer.doSortAll(deco);
                    foreach (BWDeco d in deco)
                        d.paint(e.Graphics);
                }
            }
        }

        #endregion
        #region PAINTING
        /// <summary>
        /// Paints client area including background.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The background is painted first so that decorations are drawn on top of it.
            base.OnPaint(e);
            this.paintDeco(e);
        }

        #endregion
        #region INTERACTION

        /// <summary>
        /// Sets a portlet focus / changes the active style.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            BWSysUtils.pretendFocusChange(this);
        }

        /// <summary>
        /// Sets the scroll position.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            BWSysUtils.handleScrollChange(this, se);
        }

        #endregion        
        #region DISPOSE
        /// <summary>
        /// Disposes.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Tag is cleared so that a paint arriving after disposal finds no portlet and draws no
            // decorations.
            this.Tag = null;
            this.Events.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }

	/// <summary>
	/// moves the label towards the right edge.
	/// </summary>
	class SpringToolStripLabel : ToolStripLabel
	{
		internal SpringToolStripLabel(string label) : base(label)
		{
			this.Text = "This is a rather long text that should do an ellipsis";
            this.Overflow = ToolStripItemOverflow.Never; 
		}

		public override Size GetPreferredSize(Size constrainingSize)
		{
			// The label takes whatever width the other items leave. A 300 px owner holding items
			// of 40 and 60 px gives 200 px. The result goes negative when the others are wider
			// than the owner, and Owner must already be set.
			int len = this.Owner.DisplayRectangle.Width;
			foreach (ToolStripItem item in this.Owner.Items)
			{
				if (item != this)
					len -= item.GetPreferredSize(constrainingSize).Width;
			}
			
			return new Size(len, constrainingSize.Height);
		}
	}

    /// <summary>
    /// Sorts the Portlet instances by the position property.
    /// </summary>
    class BWPortletSorter : IComparer<int>
    {
        /// <summary>
        /// Orders by ViewPos, highest first: with ViewPos 5 and 2 this returns 2 - 5 = -3, so the
        /// portlet at 5 sorts ahead of the one at 2.
        /// </summary>
        internal static Comparison<BWPortlet> Default = delegate(BWPortlet p1, BWPortlet p2)
        {
            return p2.ViewPos - p1.ViewPos;
        };

        internal BWPortletSorter()
        { }

        /// <summary>
        /// Orders ascending, the reverse direction of Default above.
        /// </summary>
        public int Compare(int x, int y)
        {
            return x - y;
        }
    }

    #endregion

}

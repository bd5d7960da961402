/*
 * Base component that carries a solneVo control as its Parent and raises ParentChanged every time
 * Parent is assigned, even with the same value. The container constructor registers the component
 * with the given container. Both constructors create an internal container that Dispose releases
 * when disposing is true.
 */
using System;
using System.ComponentModel;
using System.Security;

namespace solneVo
{
    [DesignTimeVisible(false)]
    public class wComponent : Component {

        private solneVo.Controls.IwControl parent;
        private System.ComponentModel.IContainer components;
        #region Ctor
        public wComponent(){
            InitializeComponent();
        }

        /// <summary>
        /// Passing a null container throws here, before InitializeComponent runs.
        /// </summary>
        public wComponent(IContainer container) {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();
        }
        #endregion
        #region Events
        private EventHandler mParentChanged;

        /// <summary>
        /// Raises ParentChanged with this component as sender, only when a handler is attached.
        /// </summary>
        protected virtual void OnParentChanged(EventArgs e) {
            if (mParentChanged != null)
                mParentChanged(this, e);
        }
        #endregion

        #region Public Members

        public solneVo.Controls.IwControl Parent {
            get{return parent;}
            set{
                parent = value;
                OnParentChanged(new EventArgs());
            }
        }

        ///<summary>
        ///Occurs when the Parent property value changes.
        ///</summary>
        public event EventHandler ParentChanged {
        add { mParentChanged += value; }
        remove { mParentChanged -= value; }
        }

        
        #endregion
        #region Protected Methods

        protected override void Dispose(bool disposing) {
            if( disposing ) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}

using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Utility;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    public sealed class GridLayoutView : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal dje_zR6FPSBJ5SWRVU298S37WGMVJP8HDY42DXQ_ejd GridView;

        internal dje_zW58A3RHE5XN6EKH7G8NHVTEH8PPQ_ejd PersistenceView;

        internal ChartView SummaryView;

        private bool _contentLoaded;

        public GridLayoutView()
        {
            InitializeComponent();
            RegisterMessages();
        }
        private void RegisterMessages()
        {
            WeakReferenceMessenger.Default.Register<DialogCloseMessage>(this, delegate (object _, DialogCloseMessage m)
            {
                string text = m.flv;
                if (!(text == StringLookup.chd(-492096065)))
                {
                    if (!(text == StringLookup.chd(-492096080)))
                    {
                        if (!(text == StringLookup.chd(-492096418)))
                        {
                            return;
                        }
                    }
                    else
                    {
                        GridView.eyd();
                        return;
                    }
                    GridView.eyb();
                }
            });
        }
        public void OnKeyDown(KeyEventArgs e)
        {
            GridView.eyo(e);
        }
        public void RestoreLayout(GridViewPersistenceHelper h, int i)
        {
            PersistenceView.fdw(h, i);
            GridView.exx();
        }
        public void SaveLayout(GridViewPersistenceHelper h, int i)
        {
            PersistenceView.fdx(h, i);
            GridView.exy();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.chd(-492096030), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }


        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.GridView = (dje_zR6FPSBJ5SWRVU298S37WGMVJP8HDY42DXQ_ejd)target;
                    return;
                case 2:
                    this.PersistenceView = (dje_zW58A3RHE5XN6EKH7G8NHVTEH8PPQ_ejd)target;
                    return;
                case 3:
                    this.SummaryView = (ChartView)target;
                    return;
            }
            this._contentLoaded = true;
        }
    }
}

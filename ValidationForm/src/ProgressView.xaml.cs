/*
 * A window that runs a ProgressModel's StartProcess on a BackgroundWorker once its content has
 * first rendered, and closes itself when the work completes. Result holds the model's return
 * value, and Error holds an exception message if the work throws. Both are read by the caller
 * after the window closes. Without a model, the window closes right away and Result stays false.
 */
using Serilog;
using System;
using System.ComponentModel;
using System.Windows;

namespace ValidationForm
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : Window, IDisposable
    {
        private readonly ProgressModel _model;

        public ProgressView()
        {
            InitializeComponent();
        }

        public ProgressView(ProgressModel model)
        {
            _model = model;
            // The DataContext is set before InitializeComponent, so XAML bindings find the model
            // as soon as they are created.
            DataContext = model;

            InitializeComponent();
        }

        public bool Result { get; set; }
        public string Error { get; set; } = null;

        protected override void OnContentRendered(EventArgs e)
        {
            if (_model == null)
            {
                // The parameterless constructor leaves no model, so there is nothing to run.
                Close();
                return;
            }

            base.OnContentRendered(e);

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                try
                {
                    // This runs off the UI thread. StartProcess must not touch UI elements
                    // directly; status changes reach the window only through property change
                    // notifications.
                    Result = _model.StartProcess();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "failed to process");
                    Error = ex.Message;
                    Result = false;
                }
            };
            // RunWorkerCompleted runs after DoWork, including when DoWork caught an exception. So
            // the window closes whether the work failed or succeeded.
            worker.RunWorkerCompleted += (sender, args) =>
            {
                Close();
            };
            worker.RunWorkerAsync();
        }

        public void Dispose()
        {
            Close();
        }
    }
}

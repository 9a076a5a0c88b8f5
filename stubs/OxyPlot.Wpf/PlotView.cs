// Stand-in for OxyPlot.Wpf, which is not served here. PlotView shows its PlotModel as a picture:
// OxyPlot.SkiaSharp's PngExporter draws the model to PNG bytes at the control's size, and an Image
// shows them. It draws again when Model changes, on InvalidatePlot (also when the view model calls
// PlotModel.InvalidatePlot, since the model is attached to this view) and when the size changes.
// Background is painted under the picture. No mouse pan/zoom, tracker or clipboard.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;

[assembly: System.Windows.Markup.XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
	public class PlotView : ContentControl, IPlotView
	{
		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
			nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue, (PlotModel)e.NewValue)));

		private readonly Image _image = new Image();
		private bool _renderPending;

		public PlotView()
		{
			Content = _image;
			SizeChanged += (s, e) => InvalidatePlot(false);
		}

		public PlotModel Model
		{
			get { return (PlotModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}

		/// <summary>Draws the model again (may be called from any thread).</summary>
		public void InvalidatePlot(bool updateData = true)
		{
			lock (_image)
			{
				if (_renderPending) return;
				_renderPending = true;
			}
			Dispatcher.BeginInvoke(new Action(Render));
		}

		private void OnModelChanged(PlotModel oldModel, PlotModel newModel)
		{
			if (oldModel != null) ((IPlotModel)oldModel).AttachPlotView(null);
			if (newModel != null) ((IPlotModel)newModel).AttachPlotView(this);
			InvalidatePlot();
		}

		private void Render()
		{
			lock (_image) _renderPending = false;
			var model = Model;
			int width = (int)ActualWidth, height = (int)ActualHeight;
			if (model == null || width <= 0 || height <= 0)
			{
				_image.Source = null;
				return;
			}
			using (var stream = new MemoryStream())
			{
				lock (model.SyncRoot) new PngExporter { Width = width, Height = height }.Export(model, stream);
				stream.Position = 0;
				_image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
			}
		}

		/// <summary>Paints Background (the views set it; the model's own background is usually left empty) under the picture.</summary>
		protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
		{
			drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
		}

		PlotModel IPlotView.ActualModel => Model;
		Model IView.ActualModel => Model;
		IController IView.ActualController => null;
		OxyRect IView.ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);
		void IPlotView.HideTracker() { }
		void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
		void IPlotView.SetClipboardText(string text) { }
		void IView.SetCursorType(CursorType cursorType) { }
		void IView.HideZoomRectangle() { }
		void IView.ShowZoomRectangle(OxyRect rectangle) { }
	}
}

/*
 * A WPF control that turns a TableData3D into a 3D surface model, exposed as the read-only
 * TableDataModel property for the control's template to show. Setting TableData, or a DataChanged
 * event from the current table, rebuilds the whole model through UpdateView. Each grid cell
 * becomes a quad colored by its value, the surface is normalized into a unit cube, axis labels are
 * added as textured panels, and the scene is centered on the origin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Visual;

namespace Views
{
    internal sealed class HeatMapControl : Control
    {
        static HeatMapControl()
        {
            // Makes the control look up its default style, and so its template, keyed by its own
            // type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HeatMapControl), 
                new FrameworkPropertyMetadata(typeof(HeatMapControl)));
        }

        #region TableData
        public static readonly DependencyProperty TableDataProperty = DependencyProperty.Register(
            nameof(TableData),
            typeof(TableData3D),
            typeof(HeatMapControl),
            new UIPropertyMetadata(null, TableDataChanged)
        );
        public TableData3D TableData
        {
            get { return (TableData3D) GetValue(TableDataProperty); }
            set { SetValue(TableDataProperty, value); }
        }
        /// <summary>
        /// Moves the DataChanged subscription from the old table to the new one, then rebuilds; the
        /// weak manager lets a table that outlives the control not keep it alive.
        /// </summary>
        private static void TableDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is HeatMapControl chart))
                return;

            if (e.OldValue is TableData3D oldTableData)
                WeakEventManager<TableData3D, DataChangedEventArgs>.RemoveHandler(oldTableData, nameof(MidaRo.Business.Data.Tunes.TableData3D.DataChanged), chart.TableData_DataChanged);

            if (e.NewValue is TableData3D newTableData)
                WeakEventManager<TableData3D, DataChangedEventArgs>.AddHandler(newTableData, nameof(MidaRo.Business.Data.Tunes.TableData3D.DataChanged), chart.TableData_DataChanged);

            chart.UpdateView();
        }
        private void TableData_DataChanged(object sender, DataChangedEventArgs e)
        {
            UpdateView();
        }
        #endregion

        #region TableDataModel
        /// <summary>
        /// Only UpdateView sets the model; bindings can read it through TableDataModelProperty.
        /// </summary>
        private static readonly DependencyPropertyKey TableDataModelPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(TableDataModel),
            typeof(Model3D),
            typeof(HeatMapControl),
            new UIPropertyMetadata(null)
        );
        public static DependencyProperty TableDataModelProperty = TableDataModelPropertyKey.DependencyProperty;
        public Model3D TableDataModel
        {
            get { return (Model3D)GetValue(TableDataModelProperty); }
            private set { SetValue(TableDataModelPropertyKey, value); }
        }
        #endregion

        private void UpdateView()
        {
            // With no table the model is cleared, so the view shows nothing.
            if (TableData == null)
            {
                TableDataModel = null;
                return;
            }

            var surface = new Model3DGroup();
            double minX = double.PositiveInfinity;
            double minZ = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxZ = double.NegativeInfinity;

            // The vertical range comes from the table's own min and max, which also feeds the
            // color scale below.
            var minY = TableData.Table.MinValue;
            var maxY = TableData.Table.MaxValue;

            // Quad corners are 0 = previous row and column, 1 = previous row, 2 = previous column,
            // 3 = current point; the two triangles 0-2-1 and 1-2-3 cover the cell.
            var triangles = new int [] { 0, 2, 1, 1, 2, 3 };

            // Rows are counted by AxisY length and columns by each row's value count, so these
            // must match the axes GetPoint indexes.
            for (int y = 0; y < TableData.AxisY.Length; y++)
            {
                var row = TableData.Rows[y];
                for (int x = 0; x < row.Values.Length; x++)
                {
                    var p = GetPoint(TableData, y, x);

                    if (p.X < minX)
                        minX = p.X;
                    if (p.Z < minZ)
                        minZ = p.Z;
                    if (p.X > maxX)
                        maxX = p.X;
                    if (p.Z > maxZ)
                        maxZ = p.Z;

                    // A quad needs a previous row and column, so a table of N by M points gives
                    // (N-1) by (M-1) cells; its color comes from the value at the cell's current
                    // corner.
                    if (y > 0 && x > 0)
                    {
                        var m = new MeshGeometry3D();
                        m.Positions.Add(GetPoint(TableData, y - 1, x - 1));
                        m.Positions.Add(GetPoint(TableData, y - 1, x));
                        m.Positions.Add(GetPoint(TableData, y, x - 1));
                        m.Positions.Add(p);
                        m.TriangleIndices = new Int32Collection(triangles);
                        var mm = new GeometryModel3D
                        {
                            Geometry = m,
                            Material = new DiffuseMaterial(HeatMap.GetBrush(p.Y, minY, maxY)),
                            BackMaterial = new DiffuseMaterial(Brushes.DarkGray),
                        };
                        surface.Children.Add(mm);
                    }
                }
            }

            // Translation comes before scaling, so each axis maps onto 0..1. For example, X from
            // 500 to 6500 puts 3500 at 0.5. An axis with no spread (one column or row, or equal
            // values) keeps scale 1, so it lies at 0.
            var tg = new Transform3DGroup();
            tg.Children.Add(new TranslateTransform3D(-minX, -minY, -minZ));
            tg.Children.Add(new ScaleTransform3D(maxX > minX ? 1d / (maxX - minX) : 1d, maxY > minY ? 1d / (maxY - minY) : 1d, maxZ > minZ ? 1d / (maxZ - minZ) : 1d));
            surface.Transform = tg;

            // Labels are placed in the normalized space just past the far edge of each axis at
            // 1.05, and are not scaled by the surface transform.
            var labels = new Model3DGroup();
            labels.Children.Add(CreateTextPanel(TableData.Table.AxisXLabel, .15d, new Point(1.05d, 0.02d), true));
            labels.Children.Add(CreateTextPanel(TableData.Table.AxisYLabel, .15d, new Point(0.02d, 1.05d), false));

            var scene = new Model3DGroup();
            scene.Children.Add(surface);
            scene.Children.Add(labels);
            // Shifting by half moves the unit cube's center to the origin.
            scene.Transform = new TranslateTransform3D(-0.5, -0.5, -0.5);
            TableDataModel = scene;
        }

        /// <summary>
        /// Builds a flat rectangle in the Y = 0 plane textured with the rendered text, its short
        /// side equal to scale; up lays the text along X, otherwise along Z.
        /// </summary>
        private Model3D CreateTextPanel(string text, double scale, Point pos, bool up)
        {
            var textPanel = new TextBlock(new Run(text)) { Foreground = Brushes.Black };
            // Measuring fills DesiredSize, which the aspect calculation needs; BitmapCache at 4.0
            // renders the text at four times resolution to keep it sharp.
            textPanel.Measure(new Size(1000, 1000));
            textPanel.CacheMode = new BitmapCache(4.0);

            var material = new DiffuseMaterial(new BitmapCacheBrush(textPanel));
            // The long side keeps the text's proportions: text measuring 200 by 20 at scale 0.15
            // gives a panel 1.5 long and 0.15 wide.
            double aspectRatio = textPanel.DesiredSize.Width * scale / textPanel.DesiredSize.Height;

            MeshGeometry3D mesh = new MeshGeometry3D();
            Point3D p0, p1, p2, p3;
            if (up)
            {
                p0 = new Point3D(pos.X, 0, pos.Y);
                p1 = new Point3D(pos.X + aspectRatio, 0, pos.Y);
                p2 = new Point3D(pos.X + aspectRatio, 0, pos.Y + scale);
                p3 = new Point3D(pos.X, 0, pos.Y + scale);
            }
            else
            {
                p0 = new Point3D(pos.X, 0, pos.Y + aspectRatio);
                p1 = new Point3D(pos.X, 0, pos.Y);
                p2 = new Point3D(pos.X + scale, 0, pos.Y);
                p3 = new Point3D(pos.X + scale, 0, pos.Y + aspectRatio);
            }
            // The four corners are listed twice, and the second triangle set winds the opposite
            // way, so the panel is drawn from both sides.
            mesh.Positions = new Point3DCollection(new Point3D[] { p0, p1, p2, p3, p0, p1, p2, p3 });
            mesh.TriangleIndices = new Int32Collection(new int[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7 });
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(0, 1));

            return new GeometryModel3D(mesh, material);
        }

        /// <summary>
        /// The X axis value maps to X, the table value becomes the vertical Y, and the Y axis value
        /// maps to Z; both axis cells must be NumericCellData or the cast throws.
        /// </summary>
        private Point3D GetPoint(TableData3D td, int y, int x)
        {
            var xvalue = ((NumericCellData)td.AxisX[x]).ScaledValue;
            var yvalue = ((NumericCellData)td.AxisY[y]).ScaledValue;
            var zvalue = td.Rows[y].Values[x].ScaledValue;
            return new Point3D(xvalue, zvalue, yvalue);
        }
    }
}

/*
 * Lets a user build a graphical password by picking images from a thumbnail viewer and toggling
 * cells of a 12 by 12 grid laid over each image. Picking a thumbnail sets Image, which repaints
 * the grid along with any cells already chosen on that image. Clicks and drags toggle cells in one
 * ImageCells list that spans all images, and each toggle raises PasswordChanged. EvaluatePassword
 * then reads the raw pixels of every chosen cell in the order they were chosen. It returns the
 * SHA-1 hash of those bytes as hex text, or null when the cell count is outside 10 to 30.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.IO.Packaging;
using System.Reflection;
using System.Windows.Media.Media3D;
using System.Security.Cryptography;
using System.Windows.Ink;

namespace GraphicalPassword
{
    /// <summary>
    /// Interaction logic for GraphicalPasswordLoginWindow.xaml
    /// </summary>
    public partial class GraphicalPasswordLoginWindow : UserControl
    {
        #region Fields
        /// <summary>
        /// Bounds on the number of chosen cells: EvaluatePassword needs 10 to 30, and AddNewCell
        /// stops adding once 30 are held.
        /// </summary>
        private const int MinSelected = 10;
        private const int MaxSelected = 30;
        /// <summary>
        /// Cells per side, giving 12 columns and 12 rows, or 144 cells per image.
        /// </summary>
        private const int CellCount = 12;
        private System.Windows.Media.Imaging.BitmapImage _image;
        private string _password;
        /// <summary>
        /// Backing delegate for PasswordChanged; it is null while no handler is attached, which
        /// RaisePasswordChanged checks.
        /// </summary>
        private EventHandler _validPasswordChanged;

        /// <summary>
        /// Cells from every image, kept in selection order; that order sets both the numbers drawn
        /// on the grid and the order in which bytes are hashed.
        /// </summary>
        private ImageCells _passwordCells = new ImageCells();
        /// <summary>
        /// Grid coordinates of the last cell a click or drag landed on; it starts off-grid at
        /// (-1,-1) so the first move over the grid differs from it.
        /// </summary>
        private Point _currentCell = new Point(-1, -1);
        #endregion

        #region Properties

        /// <summary>
        /// Setting it repaints the grid for the new picture. Only cells holding this same
        /// BitmapImage instance are shown, because ImageCells compares images by reference.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage Image
        {
            get { return _image; }
            set
            {
                _image = value;

                // The picture is the grid's background brush, so it stretches with the grid and
                // the cell coordinates scale with it.
                PictureGrid.Background = new ImageBrush(_image);
                DrawGrid();
            }
        }

        /// <summary>
        /// The Images subfolder sits next to the assembly that defines this control, not in the
        /// current directory.
        /// </summary>
        private string ImagesFolder
        {
            get
            {
                // Find the Images folder in the executing assembly's directory
                Assembly assembly = Assembly.GetAssembly(this.GetType());
                string assemblyDirectory = System.IO.Path.GetDirectoryName(assembly.Location);
                return System.IO.Path.Combine(assemblyDirectory, "Images");
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Custom accessors route handlers to _validPasswordChanged. The event fires after every
        /// AddNewCell call, whatever the cell count, but ClearPassword and SetCells do not raise
        /// it.
        /// </summary>
        public event EventHandler PasswordChanged
        {
            add { _validPasswordChanged += value; }
            remove { _validPasswordChanged -= value; }
        }
        #endregion

        #region Constructors, Load

        public GraphicalPasswordLoginWindow()
        {
            InitializeComponent();
            // Loads the thumbnails at construction; _image stays null, and clicks are ignored,
            // until a thumbnail is picked.
            FillTabControls();


        }
        #endregion

        #region Methods

        #region Drawing

        // Draws the Grid and the previous cells of the password
        private void DrawGrid()
        {
            // Clear the PictureGrid
            PictureGrid.Children.Clear();

            // We need to scale the dimensions when drawing
            // The 'trick' is to multiply the cell's width and height by the drawed image width and height respectively

            // For future calcs
            double height = PictureGrid.ActualHeight;
            // These are rendered sizes, so both are 0 before layout; a later size change calls
            // DrawGrid again with real values.
            double width = PictureGrid.ActualWidth;

            // We calculate the cell Width/Height based on how many cells we need to draw
            double cellWidth = width / CellCount;
            // For example, a 600 by 480 grid gives cells 50 wide and 40 high.
            double cellHeight = height / CellCount;

            // draw the grid
            Brush brush = Brushes.Green;
            // Starts at 1 and stops before 12, drawing only the 11 inner lines each way.
            for (int i = 1; i < CellCount; i++)
            {
                PictureGrid.Children.Add(new Line()
                {
                    X1 = i * cellWidth,
                    X2 = i * cellWidth,
                    Y1 = 0,
                    Y2 = PictureGrid.ActualHeight,
                    Stroke = brush
                });

                PictureGrid.Children.Add(new Line()
                {
                    Y1 = i * cellHeight,
                    Y2 = i * cellHeight,
                    X1 = 0,
                    X2 = PictureGrid.ActualWidth,
                    Stroke = brush
                });
            }


            // Draw the cells that we have stored already
            List<Point3D> points = _passwordCells.GetCellPoints(_image);

            // Z holds the cell's 1-based position in the whole password, so the numbers shown on
            // one image can skip those chosen on other images.
            foreach (var point in points)
            {
                DrawSelectedCell(cellWidth, cellHeight, (int)point.X, (int)point.Y, (int)point.Z);
            }
        }


        /// <summary>
        /// Cell sizes follow ActualWidth and ActualHeight, so every resize rebuilds all lines and
        /// markers from scratch.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawGrid();
        }

        #endregion

        #region Mouse Clicking

        private void PictureGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a plain left click counts, and only once an image is chosen, since each cell is
            // stored together with _image.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed
                && e.RightButton == System.Windows.Input.MouseButtonState.Released
                && _image != null)
            {
                ProcessMouseEvent(e);
            }
        }

        /// <summary>
        /// Shared by click and drag: maps the pointer to a cell, then toggles that cell.
        /// </summary>
        private void ProcessMouseEvent(MouseEventArgs e)
        {
            double cellWidth;
            double cellHeight;
            int cellX;
            int cellY;
            GetCellPosition(e, out cellWidth, out cellHeight, out cellX, out cellY);
            AddNewCell(cellWidth, cellHeight, cellX, cellY);
        }

        // cellX and ceY are from 0-CellCount
        private void AddNewCell(double cellWidth, double cellHeight, int cellX, int cellY)
        {
            // Recorded before the toggle so that further drag moves within this cell do not toggle
            // it again.
            _currentCell = new Point(cellX, cellY);

            // If the number of cells in the Password are less than max
            // If the cell I clicked in isn't part of the stored cells, add it
            if (!_passwordCells.Contains(_image, cellX, cellY)
                && _passwordCells.Count < MaxSelected)
            {
                _passwordCells.Add(_image, cellX, cellY);

                // The list count equals the new cell's 1-based position, because the cell was just
                // appended.
                DrawSelectedCell(cellWidth, cellHeight, cellX, cellY, _passwordCells.Count);

                RaisePasswordChanged();
            }
            else
            {
                // Reached for a cell already chosen, and also for a new cell once 30 are held,
                // where nothing matches. The whole grid is redrawn because removing a cell shifts
                // the numbers of every later cell.
                _passwordCells.RemoveCell(_image, cellX, cellY);
                DrawGrid();
                RaisePasswordChanged();
            }
        }

        private void GetCellPosition(MouseEventArgs e, out double cellWidth, out double cellHeight, out int cellX, out int cellY)
        {
            Point posInGrid = e.GetPosition(PictureGrid);

            cellWidth = PictureGrid.ActualWidth / CellCount;
            cellHeight = PictureGrid.ActualHeight / CellCount;

            // Truncation maps positions to 0-based cells: with 50-wide cells, x = 149 gives 149 /
            // 50 = 2.98, which is cell 2.
            cellX = (int)(posInGrid.X / cellWidth);
            cellY = (int)(posInGrid.Y / cellHeight);
        }

        private void RaisePasswordChanged()
        {
            if (_validPasswordChanged != null)
            {
                _validPasswordChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Draws a translucent green rectangle with the selection number on top, placed by its
        /// top-left margin; for cell (2,1) with 50 by 40 cells the margin is 100 left and 40 top.
        /// Both elements are one unit smaller than the cell.
        /// </summary>
        private void DrawSelectedCell(double cellWidth, double cellHeight, int cellX, int cellY, int index)
        {
            PictureGrid.Children.Add(new Rectangle()
            {
                Width = cellWidth - 1,
                Height = cellHeight - 1,
                Margin = new Thickness(cellX * (cellWidth), cellY * (cellHeight), 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Fill = Brushes.Green,
                Opacity = .3
            });


            PictureGrid.Children.Add(new TextBlock()
            {
                Width = cellWidth - 1,
                Height = cellHeight - 1,
                Margin = new Thickness(cellX * (cellWidth), cellY * (cellHeight), 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = Brushes.Blue,
                FontFamily = new FontFamily("Arial Narrow"),
                FontSize = 18,
                Text = index.ToString(),
                TextAlignment = TextAlignment.Center
            });
        }
        #endregion

        #region Evaluating the password
        /// <summary>
        /// Returns null when fewer than 10 or more than 30 cells are chosen, so callers must treat
        /// null as no usable password.
        /// </summary>
        public string EvaluatePassword()
        {
            string password = null;

            if (_passwordCells.Count <= MaxSelected && _passwordCells.Count >= MinSelected)
            {

                // the password that is being built
                MemoryStream passwordData = new MemoryStream();

                // look at all the images and get the NECESARRY cells of each one
                foreach (SelectedSquare item in _passwordCells)
                {
                    BitmapImage image = item.Image;
                    double height = image.PixelHeight;
                    double width = image.PixelWidth;
                    double cellWidth = width / CellCount;
                    double cellHeight = height / CellCount;

                    // Cells are cut from the image's own pixels, not the on-screen grid. A 1200 by
                    // 960 image gives 100 by 80 pixel cells, so cell (2,1) spans x 200 to 300 and
                    // y 80 to 160. Because both ends are truncated, neighbouring cells share their
                    // edges even when the size is not a multiple of 12.
                    byte[] cellData = GetCellData(image, (int)(item.X * cellWidth), (int)(item.Y * cellHeight), (int)((item.X + 1) * cellWidth), (int)((item.Y + 1) * cellHeight));

                    // Bytes are appended in selection order, so the same cells chosen in a
                    // different order give a different hash.
                    passwordData.Write(cellData, 0, cellData.Length);
                }



                // hash the password
                using (SHA1 sha1 = SHA1.Create())
                {
                    // GetBuffer can be longer than the written data, so only the first Length
                    // bytes are hashed.
                    byte[] psw = sha1.ComputeHash(passwordData.GetBuffer(), 0, (int)passwordData.Length);

                    // convert the password to a string
                    password = BitConverter.ToString(psw).Replace("-", string.Empty);
                }
            }

            return password;
        }

        private byte[] GetCellData(BitmapImage source, int x1, int y1, int x2, int y2)
        {
            // Calculate the size of the cell
            int width = x2 - x1;
            int height = y2 - y1;
            // Bytes per row of the cell alone; a 32-bit format gives 32 / 8 = 4 bytes per pixel,
            // so a 100-pixel-wide cell has a stride of 400.
            int stride = width * (source.Format.BitsPerPixel / 8);

            // Only copies the pixels of the cell
            byte[] data = new byte[stride * height];

            // Copies only that rectangle, row after row, into data starting at offset 0.
            source.CopyPixels(new Int32Rect(x1, y1, width, height), data, stride, 0);

            return data;
        }
        #endregion


        // Gets the Images in the Images Folder
        private List<string> GetImageFiles()
        {
            // Get all the files from the folder
            List<string> result = new List<string>();
            string[] patterns = new[] { "*.png" };

            // Add all the files that matches each pattern
            foreach (string filter in patterns)
            {
                result.AddRange(Directory.GetFiles(ImagesFolder, filter));
            }

            return result;
        }

        // Point the viewer to the Images folder
        private void FillTabControls()
        {
            // Setting Path makes the viewer rescan the folder and rebuild its thumbnail list.
            Viewer.Path = ImagesFolder;

        }

        /// <summary>
        /// If we change Tabs, we need to "uncheck" the item
        /// </summary>
        private void item_LostFocus(object sender, RoutedEventArgs e)
        {
            // Expects sender to be a TabItem whose Tag holds its ThumbnailViewer. With the
            // selection cleared, picking the same thumbnail again raises a fresh selection change.
            TabItem tabItem = sender as TabItem;
            ThumbnailViewer viewer = tabItem.Tag as ThumbnailViewer;
            viewer.ClearSelection();
        }

        public void ClearPassword()
        {
            // Empties the shared list and removes every marker, but raises no PasswordChanged.
            _passwordCells.Clear();
            DrawGrid();
        }

        /// <summary>
        /// Hides the inner content rather than this control, and Hidden keeps its layout space
        /// reserved.
        /// </summary>
        public void Show(bool visible)
        {
            (this.Content as FrameworkElement).Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        #region Properties

        /// <summary>
        /// The copy has its own list and its own SelectedSquare objects, so later clicks do not
        /// change it; the BitmapImage references are shared.
        /// </summary>
        public ImageCells GetCellsCopy()
        {
            return _passwordCells.Clone();

        }

        public void SetCells(ImageCells cells)
        {
            // Keeps the given instance itself, not a copy, so later clicks change the caller's
            // object; null becomes an empty set, and no PasswordChanged is raised.
            _passwordCells = cells ?? new ImageCells();
            DrawGrid();
        }
        #endregion

        #endregion

        private void PictureGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed
                && e.RightButton == System.Windows.Input.MouseButtonState.Released
                && e.MiddleButton == System.Windows.Input.MouseButtonState.Released
                && _image != null)
            {
                double cellWidth;
                double cellHeight;
                int cellX;
                int cellY;
                GetCellPosition(e, out cellWidth, out cellHeight, out cellX, out cellY);

                // While the left button is held, each newly entered cell is toggled; moves within
                // the current cell do nothing, so one cell is not toggled over and over.
                if (cellX != _currentCell.X
                    || cellY != _currentCell.Y)
                {

                    ProcessMouseEvent(e);
                }
            }
        }

        private void viewer_SelectedImageChanged(object sender, SelectedImageChangedEventArgs e)
        {
            // Assigning Image redraws the grid with the cells already chosen on the newly picked
            // picture.
            Image = e.Image;
        }
    }
}

/*
 * Holds a graphical password's chosen cells as an ordered list of entries, each pairing an image
 * with a cell column and row. Two entries match only when they hold the same BitmapImage instance
 * and the same X and Y. List order is selection order, which GetCellPoints numbers and enumeration
 * returns.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;

namespace GraphicalPassword
{
    public class ImageCells : IEnumerable<SelectedSquare>
    {
        private List<SelectedSquare> _passwordCells = new List<SelectedSquare>();

        #region Properties
        public int Count
        {
            get { return _passwordCells.Count; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Does not check for duplicates, so callers test Contains first.
        /// </summary>
        public void Add(System.Windows.Media.Imaging.BitmapImage image, int x, int y)
        {
            _passwordCells.Add(new SelectedSquare { Image = image, X = x, Y = y });
           
        }



        public bool Contains(System.Windows.Media.Imaging.BitmapImage image, int x, int y)
        {
            foreach (SelectedSquare item in _passwordCells)
            {
                if (item.Image == image && item.X == x && item.Y == y)
                {
                    return true;
                }
            }
            return false;
        }

        public List<Point3D> GetCellPoints(System.Windows.Media.Imaging.BitmapImage image)
        {
            List<Point3D> points = new List<Point3D>();

            for (int i = 0, count = _passwordCells.Count; i < count; i++)
            {
                SelectedSquare cell = _passwordCells[i];
                if (cell.Image == image)
                {
                    // Z is the entry's 1-based index in the whole list: with cells chosen on image
                    // A, then B, then A, image A gets Z values 1 and 3.
                    points.Add(new Point3D(cell.X, cell.Y, i + 1));
                }
            }

            return points;
        }

        public void RemoveCell(SelectedSquare cellToRemove)
        {
            // Get the Cell that we want
            foreach (SelectedSquare item in _passwordCells)
            {
                if (item.Image == cellToRemove.Image && item.X == cellToRemove.X && item.Y == cellToRemove.Y)
                {
                    // Returning right after Remove stops the foreach from carrying on over a list
                    // that has changed; only the first match is removed.
                    _passwordCells.Remove(item);
                    return;
                }
            }
        }

        public void RemoveCell(System.Windows.Media.Imaging.BitmapImage image, int cellX, int cellY)
        {
            // Get the Cell that we want
            foreach (SelectedSquare item in _passwordCells)
            {
                if (item.Image == image && item.X == cellX && item.Y == cellY)
                {
                    _passwordCells.Remove(item);
                    return;
                }
            }
        }

        public void Clear()
        {
            _passwordCells.Clear();
        }
        #endregion

        public ImageCells Clone()
        {
            ImageCells copy = (ImageCells)MemberwiseClone();

            // MemberwiseClone would share the list, so the copy gets a new list filled with cloned
            // squares.
            copy._passwordCells = new List<SelectedSquare>();

            foreach (var cell in _passwordCells)
            {
                copy._passwordCells.Add(cell.Clone());
            }

            return copy;
        }

        public IEnumerator<SelectedSquare> GetEnumerator()
        {
            return _passwordCells.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _passwordCells.GetEnumerator();
        }
    }
}

/*
 * Position, rotation and per-axis scale of an entity. Previous holds the position before the last
 * step, so a caller can measure how far the entity really moved. Changing the position, the
 * rotation or a scale raises PropertyChanged, which Entity uses to rebuild its cached world matrix.
 */
using Microsoft.Xna.Framework;
using System.ComponentModel;

namespace LastMinuteGame.Physics
{
    public class Transform : INotifyPropertyChanged
    {
        private Vector3 position;
        private Quaternion rotation = Quaternion.Identity;
        private float scaleX = 1, scaleY = 1, scaleZ = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public Transform(Vector3 position)
        {
            this.position = position;
            Previous = position;
        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; OnPropertyChanged(nameof(Position)); }
        }

        /// <summary>
        /// Set by the caller before it moves the entity; changing it raises no event.
        /// </summary>
        public Vector3 Previous { get; set; }

        public Quaternion Rotation
        {
            get { return rotation; }
            set { rotation = value; OnPropertyChanged(nameof(Rotation)); }
        }

        public float ScaleX
        {
            get { return scaleX; }
            set { scaleX = value; OnPropertyChanged(nameof(ScaleX)); }
        }

        public float ScaleY
        {
            get { return scaleY; }
            set { scaleY = value; OnPropertyChanged(nameof(ScaleY)); }
        }

        public float ScaleZ
        {
            get { return scaleZ; }
            set { scaleZ = value; OnPropertyChanged(nameof(ScaleZ)); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Studio.DataModel.Model
{
    /// <summary>
    /// An image placed in the scene to build from. It is saved in the model file as its image
    /// bytes (under ImageName) plus the JSON of the members marked for serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ReferenceImage : ISelectable, IRenameable
    {
        private Vector3 _position;
        private Quaternion _rotation = Quaternion.identity;
        private Vector3 _scale = Vector3.one;
        private bool _isSelected;
        private bool _isHidden;
        private bool _isLocked;
        private bool _isOverlay;
        private float _opacity = 1f;
        private string _customName;

        public event Action TransformUpdated;
        public event Action OpacityUpdated;
        public event Action LockedStateUpdated;
        public event Action HiddenStateUpdated;
        public event Action OverlayStateUpdated;
        public event Action SelectionStateChanged;
        public event Action CustomNameUpdated;

        [JsonProperty]
        public string ImageName { get; set; }

        /// <summary>
        /// The encoded image file (PNG or JPG).
        /// </summary>
        public byte[] TextureData { get; set; }

        /// <summary>
        /// The decoded image; null until LoadTexture.
        /// </summary>
        public Texture2D Texture { get; private set; }

        /// <summary>
        /// Size before scaling: one unit (LDU) a pixel, one unit thick.
        /// </summary>
        public Vector3 LocalSize { get; private set; } = Vector3.one;

        [JsonProperty]
        public bool FreeScaling { get; set; }

        public Vector3 Position
        {
            get => _position;
            set
            {
                _position = value;
                TransformUpdated?.Invoke();
            }
        }

        public Quaternion Rotation
        {
            get => _rotation;
            set
            {
                _rotation = value;
                TransformUpdated?.Invoke();
            }
        }

        public Vector3 Scale
        {
            get => _scale;
            set
            {
                _scale = value;
                TransformUpdated?.Invoke();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                SelectionStateChanged?.Invoke();
            }
        }

        [JsonProperty]
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                if (_isHidden == value)
                    return;
                _isHidden = value;
                HiddenStateUpdated?.Invoke();
            }
        }

        [JsonProperty]
        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                if (_isLocked == value)
                    return;
                _isLocked = value;
                LockedStateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Drawn over the model instead of inside the scene.
        /// </summary>
        [JsonProperty]
        public bool IsOverlay
        {
            get => _isOverlay;
            set
            {
                if (_isOverlay == value)
                    return;
                _isOverlay = value;
                OverlayStateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// 0 (invisible) to 1 (opaque); values outside are clamped.
        /// </summary>
        [JsonProperty]
        public float Opacity
        {
            get => _opacity;
            set
            {
                _opacity = Mathf.Clamp01(value);
                OpacityUpdated?.Invoke();
            }
        }

        [JsonProperty]
        public string CustomName
        {
            get => _customName;
            set
            {
                if (_customName == value)
                    return;
                _customName = value;
                CustomNameUpdated?.Invoke();
            }
        }

        /// <summary>
        /// The name shown while no custom name is set: the image file name.
        /// </summary>
        public string DefaultName => ImageName;

        [JsonProperty("Position")]
        private float[] PositionValues
        {
            get => new[] { _position.x, _position.y, _position.z };
            set => _position = new Vector3(value[0], value[1], value[2]);
        }

        [JsonProperty("Rotation")]
        private float[] RotationValues
        {
            get => new[] { _rotation.x, _rotation.y, _rotation.z, _rotation.w };
            set => _rotation = new Quaternion(value[0], value[1], value[2], value[3]);
        }

        [JsonProperty("Scale")]
        private float[] ScaleValues
        {
            get => new[] { _scale.x, _scale.y, _scale.z };
            set => _scale = new Vector3(value[0], value[1], value[2]);
        }

        /// <summary>
        /// Decodes TextureData into Texture and sets LocalSize from the image size.
        /// </summary>
        public void LoadTexture()
        {
            if (Texture != null)
                return;

            var texture = new Texture2D(2, 2);
            texture.LoadImage(TextureData);
            Texture = texture;
            LocalSize = new Vector3(texture.width, texture.height, 1f);
        }

        /// <summary>
        /// Frees the decoded image; TextureData is kept so it can be loaded again.
        /// </summary>
        public void UnloadTexture()
        {
            if (Texture == null)
                return;

            UnityEngine.Object.Destroy(Texture);
            Texture = null;
        }
    }
}

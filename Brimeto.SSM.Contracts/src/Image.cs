using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    /// <summary>
    /// Camera model for one captured picture; every member is required, so a sender must fill all
    /// of them.
    /// </summary>
    [DataContract]
    public class Image : Entity
    {
        /// <summary>
        /// path to image
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Path { get; set; }
        
        /// <summary>
        /// the position of the camera center that produced the image
        /// </summary>
        [DataMember(IsRequired = true)]
        public SystemAndCoordinate CameraOrigin { get; set; }

        /// <summary>
        /// the direction the camera was pointed when the image was captured, it does not have to point towards the (0, 0)
        /// </summary>
        [DataMember(IsRequired = true)]
        public SystemAndCoordinate ViewDirection { get; set; }

        /// <summary>
        /// the direction of up in the captured image (i.e. the direction of the vertical axis of the image plane).
        /// </summary>
        [DataMember(IsRequired = true)]
        public SystemAndCoordinate UpDirection { get; set; }

        /// <summary>
        /// width of the captured image in pixels
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ImageWidth { get; set; }

        /// <summary>
        /// the height of the captured image in pixels
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ImageHeight { get; set; }

        /// <summary>
        /// focal length of the camera used to capture the image (same units as image coordinates).
        /// </summary>
        [DataMember(IsRequired = true)]
        public Double FocalLength { get; set; }

        /// <summary>
        /// the principal point of the camera used to capture the image (typically the center coordinates of the image) 
        /// expressed in the same units as image coordinates.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Tuple2D OpticalCenter { get; set; }
    }
}

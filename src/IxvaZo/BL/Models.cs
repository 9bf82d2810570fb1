/*
 * Small data types shared by the business layer: entities keyed by a string Id, login and token
 * shapes, the verdict that FishArea.getFishingPermission returns, and the event data for update
 * progress.
 */
using System;
using IxvaZo.BL.Contracts;

namespace IxvaZo.BL
{
    public class Picture : IBusinessEntity
    {
        public string Id { get; set; }
        public string MimeType { get; set; }
    }

    public enum ResourceType
    {
        Picture,
        Document
    }

    public class Resource : IBusinessEntity
    {
        public string Id { get; set; }
        public ResourceType ResouceType { get; set; }
    }

    public class Token
    {
        public string TokenKey { get; set; }
    }

    public class Login
    {
        public string UserName { get; set; }
        public string Secret { get; set; }
    }

    public class User : IBusinessEntity
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Secret { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// A VISpas number of the user.
    /// </summary>
    public class FishBadge
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// NoFishBadge is returned when the area accepts none of the three documents, not when the user
    /// lacks one.
    /// </summary>
    public enum FishingPermission
    {
        NoFishBadge,
        Allowed,
        NotAllowed
    }

    public class UpdateProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Size is set once in the constructor and is the only data these event args carry.
        /// </summary>
        public int Size { get; }

        public UpdateProgressEventArgs(int size)
        {
            Size = size;
        }
    }
}

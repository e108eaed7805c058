/*
 * Holds one user's profile details as read-only values, built either from the current user's
 * account info or from another user's record. When a profile picture id is present, construction
 * hooks into the shared web client's friend-picture event and requests the picture. The handler
 * keeps only the reply for this UserId, detaches itself, stores the decoded texture and raises
 * OnUserInfoUpdated. Company name and image are the only state that changes after construction.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.Utils;
using System;
using Dorvorio.Models.API.Users;
using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings
{
    /// <summary>
    /// Represents a user information.
    /// </summary>
    public class DorvorioUserInfo : IEquatable<DorvorioUserInfo>
    {
        /// <summary>
        /// Occurs when user information is updated.
        /// </summary>
        public event Action<DorvorioUserInfo> OnUserInfoUpdated;

        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        public int UserId { get; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the user surname.
        /// </summary>
        public string Surname { get; }

        /// <summary>
        /// Gets the user account name.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Gets the user email address.
        /// </summary>
        public string EmailAddress { get; }

        /// <summary>
        /// Gets the user phone number.
        /// </summary>
        public string PhoneNumber { get; }

        /// <summary>
        /// Gets or sets the company name.
        /// </summary>
        public string CompanyName { get; private set; }

        /// <summary>
        /// Gets the user time zone.
        /// </summary>
        public string TimeZone { get; }

        /// <summary>
        /// Gets the profile image.
        /// </summary>
        public Texture2D ProfileImage { get; private set; }

        /// <summary>
        /// Picture id given at construction; it is empty on the current-user path and takes part in
        /// equality and hashing.
        /// </summary>
        private readonly string _profileImageId;


        /// <summary>
        /// Needs SessionManager.Instance and its WebClient to exist when a non-empty image id is
        /// passed. The handler is attached before the request, so a reply raised during
        /// GetProfilePictureByUserId still reaches this instance. The request is keyed by UserId,
        /// not by the image id.
        /// </summary>
        private DorvorioUserInfo(int userId, string name, string surname, string userName, string emailAddress, string phoneNumber, string timeZone, string profileImageId = "")
        {
            UserId = userId;
            Name = name;
            Surname = surname;
            UserName = userName;
            EmailAddress = emailAddress;
            PhoneNumber = phoneNumber;
            TimeZone = timeZone;
            _profileImageId = profileImageId;
            if (!string.IsNullOrEmpty(profileImageId))
            {
                SessionManager.Instance.WebClient.OnGotFriendProfilePicture += TrySetProfileImage;
                SessionManager.Instance.WebClient.GetProfilePictureByUserId(UserId);
            }
        }

        /// <summary>
        /// Passes no image id, so the default empty string skips the picture request; CompanyName
        /// stays null until SetCompanyName is called.
        /// </summary>
        public DorvorioUserInfo(CurrentUserInfo info) : this(info.UserId, info.Name, info.Surname, info.UserName, info.EmailAddress, info.PhoneNumber, info.Timezone)
        { }

        /// <summary>
        /// The user record supplies no time zone here, so TimeZone is the empty string.
        /// </summary>
        public DorvorioUserInfo(User info) : this(info.id, info.name, info.surname, info.userName, info.emailAddress, info.phoneNumber, "", info.profilePictureId)
        {
        }

        /// <summary>
        /// Sets the company name.
        /// </summary>
        /// <param name="companyName"></param>
        public void SetCompanyName(string companyName)
        {
            CompanyName = companyName;
        }

        private void TrySetProfileImage(int userId, byte[] imageData)
        {
            // Every instance waiting for a picture listens to this one event, so replies for other
            // users are ignored and the handler stays attached.
            if (UserId.Equals(userId))
            {
                // Detaching on the first match means later pictures for the same user no longer
                // reach this instance through the event.
                SessionManager.Instance.WebClient.OnGotFriendProfilePicture -= TrySetProfileImage;
                SetProfileImage(imageData);
            }
        }

        /// <summary>
        /// Sets the profile image.
        /// </summary>
        /// <param name="imageData"></param>
        public void SetProfileImage(byte[] imageData)
        {
            ProfileImage = ImageUtils.LoadTextureFromBytes(imageData);
            // Raised after the texture is assigned, so listeners already see the new ProfileImage.
            OnUserInfoUpdated?.Invoke(this);
        }

        public bool Equals(DorvorioUserInfo other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // UserId, PhoneNumber, TimeZone and ProfileImage are not compared, so two objects with
            // the same names, email, company and image id are equal.
            return _profileImageId == other._profileImageId
                   && Name == other.Name
                   && Surname == other.Surname
                   && UserName == other.UserName
                   && EmailAddress == other.EmailAddress
                   && CompanyName == other.CompanyName;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DorvorioUserInfo)obj);
        }

        /// <summary>
        /// Combines the same six fields that Equals compares, with each null counting as 0, by
        /// multiplying by 397 and XORing; unchecked lets the multiplication wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked {
                var hashCode = _profileImageId != null ? _profileImageId.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Surname != null ? Surname.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (EmailAddress != null ? EmailAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CompanyName != null ? CompanyName.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"{Name} {Surname} {CompanyName}\n{UserId}";
        }
    }
}

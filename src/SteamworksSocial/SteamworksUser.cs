/*
 * Represents one Steam user as Unity's ILocalUser, with the Steam ID set through SetID before any
 * query. Name, friendship and online state are looked up live from SteamFriends using that ID,
 * while the image is only stored. Authenticate requests a session ticket, registers a Steam
 * callback for the ticket response and, if the ticket is usable, begins an auth session;
 * OnAuthCallback later records the result and notifies the queued callbacks.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using Steamworks;

// one of the custom social classes
// implements SocialPlatforms.ILocalUser
// ILocalUser inherits IUserProfile
namespace SteamworksSocial
{
	public class SteamworksUser : ILocalUser
	{
		private HAuthTicket m_authTicket;
		private SteamworksUser[] m_friends;
		private bool m_authenticated;
		private CSteamID m_id;
		private Texture2D m_profileImage;
		private Callback<GetAuthSessionTicketResponse_t> m_authCallback;

		public event Action<bool> m_authenticateEvent;

		#region ILocalUser Properties
		public bool authenticated
		{
			get { return m_authenticated; }
		}

		public IUserProfile[] friends
		{
			get { throw new System.NotImplementedException(); }
		}
		#endregion

		#region IUserProfile Properties
		public string id
		{
			get { return m_id.m_SteamID.ToString(); }
		}

		public Texture2D image
		{
			get { return m_profileImage; }
			set { m_profileImage = value; }
		}

		public bool isFriend
		{
			get { return SteamFriends.GetFriendRelationship(m_id) == EFriendRelationship.k_EFriendRelationshipFriend; }
		}

		public UserState state
		{
			get
			{
				// Steam persona states fold into Unity's user states: online, trade-seeking and
				// play-seeking count as Online, away and snooze as OnlineAndAway, and busy as
				// OnlineAndBusy.
				switch (SteamFriends.GetFriendPersonaState(m_id))
				{
					case EPersonaState.k_EPersonaStateOnline:
					case EPersonaState.k_EPersonaStateLookingToTrade:
					case EPersonaState.k_EPersonaStateLookingToPlay:
						return UserState.Online;

					case EPersonaState.k_EPersonaStateAway:
					case EPersonaState.k_EPersonaStateSnooze:
						return UserState.OnlineAndAway;

					case EPersonaState.k_EPersonaStateBusy:
						return UserState.OnlineAndBusy;

					// Offline and any other state are reported as offline
					case EPersonaState.k_EPersonaStateOffline:
					default:
						return UserState.Offline;
				}
			}
		}

		public bool underage
		{
			get { throw new System.NotImplementedException(); }
		}

		public string userName
		{
			get { return SteamFriends.GetFriendPersonaName(m_id); }
		}
		#endregion
		
		public void Authenticate(Action<bool> callback)
		{
			// Register function for calling later
			m_authenticateEvent += callback;

			// The 1024-byte buffer is what Steam may fill with the ticket; size receives how many
			// bytes were actually written.
			byte[] byteArr = new byte[1024];
			uint size;
			m_authTicket = SteamUser.GetAuthSessionTicket(byteArr, byteArr.Length, out size);
			// Disposing the previous registration before creating a new one keeps a single
			// ticket-response handler across repeated calls.
			if (m_authCallback != null)
				m_authCallback.Dispose();
			m_authCallback = Callback<GetAuthSessionTicketResponse_t>.Create(OnAuthCallback);

			if (m_authTicket != HAuthTicket.Invalid && size != 0)
			{
				EBeginAuthSessionResult eResult = SteamUser.BeginAuthSession(byteArr, (int)size, m_id);
			}
			else
			{
				Debug.LogWarning("Couldn't get a valid auth ticket for user authentication.");

				// Call callback early, to avoid overriding m_authenticateEvent
				if (m_authenticateEvent != null)
				{
					m_authenticateEvent(false);
					m_authenticateEvent = null;
				}
			}
		}

		private void OnAuthCallback(GetAuthSessionTicketResponse_t param)
		{
			// 1 = success
			m_authenticated = param.m_eResult == EResult.k_EResultOK;
			// Notify authentication results
			m_authenticateEvent(m_authenticated);
			// Clearing the event means each queued callback hears one result and a later
			// Authenticate starts with a fresh set.
			m_authenticateEvent = null;
		}
		
		public void LoadFriends(Action<bool> callback)
		{
			throw new System.NotImplementedException();
		}

		internal void SetID(CSteamID steamID)
		{
			m_id = steamID;
		}
	}
}

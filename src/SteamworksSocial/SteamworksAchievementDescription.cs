using UnityEngine;
using UnityEngine.SocialPlatforms;
using Steamworks;

namespace SteamworksSocial
{
	// one of the custom social classes
	// this class reads data to complete interface IAchievementDescription
	// interface can also be read by leaderboard interfaces
	public class SteamworksAchievementDescription : IAchievementDescription
	{
		/// <summary>
		/// All display values are fetched from Steam on each read using this achievement API name.
		/// </summary>
		private string m_id;

		// Achievement description key with this being the id: "desc"
		public string achievedDescription
		{
			get
			{
				return SteamUserStats.GetAchievementDisplayAttribute(m_id, "desc");
			}
		}

		public bool hidden
		{
			get
			{
				return SteamUserStats.GetAchievementDisplayAttribute(m_id, "hidden") == "1";
			}
		}

		public string id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		public Texture2D image
		{
			get
			{
				// Get image index for achievement
				int imageIndex = SteamUserStats.GetAchievementIcon(m_id);

				if (imageIndex != 0) // 0 means no image
				{
					uint width;
					uint height;
					SteamUtils.GetImageSize(imageIndex, out height, out width);
					// Four bytes per pixel, RGBA, e.g. 64 by 64 gives 16384 bytes.
					byte[] imageData = new byte[width * 4 * height];

					// Non true if we failed to get db
					if (!SteamUtils.GetImageRGBA(imageIndex, imageData, imageData.Length))
						return null;

					Texture2D image = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false);
					Color32[] pixels = new Color32[width * height];
					// Rows are copied in Steam's order, so the texture's vertical orientation
					// follows the raw buffer.
					for (int i = 0; i < pixels.Length; ++i)
					{
						// Convert from Steam colour representation (bytes) to Unity's Color32
						int imageOffset = i * 4;
						pixels[i] = new Color32(imageData[imageOffset + 0], imageData[imageOffset + 1], imageData[imageOffset + 2], imageData[imageOffset + 3]);
					}
					// Set pixels
					image.SetPixels32(pixels);
					image.Apply();
					return image;
				}
				return null;
			}
		}

		public int points // Not sure how to handle these for achievements, there is no 'param' for them
		{
			get
			{
				// Always 0; Steam achievements carry no point value here.
				return 0;
			}
		}

		public string title
		{
			get
			{
				return SteamUserStats.GetAchievementDisplayAttribute(m_id, "name");
			}
		}

		public string unachievedDescription
		{
			get
			{
				// Same text as achievedDescription since Steam exposes a single description.
				return SteamUserStats.GetAchievementDisplayAttribute(m_id, "desc");
			}
		}
	}
}

/*
 * Holds currency amounts by id. Load sets each one through SetCurrency, which raises
 * OnCurrencyChanged; Save writes them as JSON fields; Parse answers Parser queries by the hash of
 * token 1.
 */
using System;
using System.Collections.Generic;
using Parse_;

/// <summary>
/// The player's currencies by id, saved; "InventoryManager ID" gives the amount of one.
/// </summary>
public class InventoryManager : Singleton<InventoryManager>, Savable, Parsable
{
	private readonly Dictionary<string, int> m_currencies = new Dictionary<string, int>();

	/// <summary>
	/// Raised with the currency id, its previous amount and its new amount.
	/// </summary>
	public event Action<string, int, int> OnCurrencyChanged;

	public string ParseId { get { return "InventoryManager"; } }

	public int GetCurrency(string id)
	{
		int amount;
		// A missing id leaves amount at 0, and a null id is looked up as the empty string.
		m_currencies.TryGetValue(id ?? string.Empty, out amount);
		return amount;
	}

	private void SetCurrency(string id, int amount)
	{
		// The old amount is read before writing so the event carries both, e.g. 5 then 8.
		int prev = GetCurrency(id);
		m_currencies[id] = amount;
		if (OnCurrencyChanged != null)
		{
			OnCurrencyChanged(id, prev, amount);
		}
	}

	public object Parse()
	{
		// Returning null makes Parser report its error text.
		if (Parser.ParseTokenCount() < 2)
		{
			return null;
		}
		foreach (string id in m_currencies.Keys)
		{
			// Ids are matched by the hash of token 1; when nothing matches, the result is 0.
			if (id.GetHashCode() == Parser.ParseTokenHash(1))
			{
				return (float)m_currencies[id];
			}
		}
		return 0f;
	}

	public string ParseError()
	{
		return "Token Count";
	}

	public void Save(ref JSONObject data)
	{
		foreach (KeyValuePair<string, int> currency in m_currencies)
		{
			data.AddField(currency.Key, currency.Value);
		}
	}

	public void Load(JSONObject data)
	{
		foreach (string key in data.keys)
		{
			SetCurrency(key, data.GetField(key).AsInt);
		}
	}

	public void ResetSave(ref JSONObject data)
	{
		m_currencies.Clear();
		Save(ref data);
	}

	public string SaveId()
	{
		return "InventoryManager";
	}
}

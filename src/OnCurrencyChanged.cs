/*
 * Fires inspector events when one currency's balance crosses a threshold or changes. OnEnable
 * checks the current balance once, fires the enough or not-enough event, then subscribes to
 * currency changes until OnDisable. CurrencyChange fires increase or decrease on every change of
 * that currency. It fires the threshold events only when m_enough flips, so repeated changes on
 * the same side of the threshold stay silent.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnCurrencyChanged : MonoBehaviour
{
	[SerializeField]
	private string m_currencyId;

	[SerializeField]
	private int m_currencyAmount;

	private bool m_enough;

	[SerializeField]
	private UnityEvent m_onEnoughCurrency = new UnityEvent();

	[SerializeField]
	private UnityEvent m_onNotEnoughCurrency = new UnityEvent();

	[SerializeField]
	private UnityEvent m_onIncrease = new UnityEvent();

	[SerializeField]
	private UnityEvent m_onDecrease = new UnityEvent();

	private void OnEnable()
	{
		if (Singleton<InventoryManager>.Instance.GetCurrency(m_currencyId) >= m_currencyAmount)
		{
			m_onEnoughCurrency.Invoke();
			m_enough = true;
		}
		else
		{
			m_onNotEnoughCurrency.Invoke();
			m_enough = false;
		}
		Singleton<InventoryManager>.Instance.OnCurrencyChanged += CurrencyChange;
	}

	private void OnDisable()
	{
		Singleton<InventoryManager>.Instance.OnCurrencyChanged -= CurrencyChange;
	}

	private void CurrencyChange(string id, int prev, int curr)
	{
		if (id == m_currencyId)
		{
			// An unchanged value, with curr equal to prev, counts as a decrease.
			if (curr > prev)
			{
				m_onIncrease.Invoke();
			}
			else
			{
				m_onDecrease.Invoke();
			}
			if (curr >= m_currencyAmount)
			{
				if (!m_enough)
				{
					m_onEnoughCurrency.Invoke();
					m_enough = true;
				}
			}
			else if (m_enough)
			{
				m_onNotEnoughCurrency.Invoke();
				m_enough = false;
			}
		}
	}
}

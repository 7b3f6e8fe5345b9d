/*
 * Fills a Text with m_format, with the results of Parser.Parse over m_parse substituted in. It
 * runs once on enable when Game exists, and again every frame when m_update is set.
 */
using UnityEngine;
using Parse_;
using UnityEngine.UI;

public class UIParseText : MonoBehaviour
{
    [SerializeField]
    private Text m_text = null;
    [SerializeField]
    private string m_format = null;
    [SerializeField]
    private string[] m_parse = null;

    [SerializeField]
    private bool m_update = false;

    void OnEnable()
    {
        if (Game.InstanceNoCreate != null)
        {
            SetText();
        }
    }

    void Update()
    {
        if (m_update)
        {
            SetText();
        }
    }

    void SetText()
    {
        m_text.text = string.Format( m_format, Parser.Parse( m_parse ) );
    }
}

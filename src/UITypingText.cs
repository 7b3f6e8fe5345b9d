/*
 * Types a string into a UI Text one character at a time, page by page, with typing sounds and
 * pauses. TypeText resets state and calls NextPage, which has GetPage lay out the remaining text
 * to find how much fits, then starts the Type coroutine. Type reveals the page, copies rich-text
 * tags whole and appends the closing tag of any open one so partial text still renders. It then
 * advances m_strIdx and reports IsComplete through the callback, and the caller calls NextPage for
 * later pages. Skip speeds up the page currently being typed.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UITypingText : MonoBehaviour
{
    /// <summary>
    /// The argument is IsComplete, which tells the receiver whether the whole string has now been
    /// typed or another page remains.
    /// </summary>
    public delegate void TypingComplete(bool complete);

    [SerializeField]
    private float m_characterDelay = 0.05f;
    [SerializeField]
    private float m_lineBreakDelay = 0.2f;
    [SerializeField]
    private float m_extendedLineBreakDelay = 1f;
    /// <summary>
    /// The pause after a skipped page, before the callback fires.
    /// </summary>
    [SerializeField]
    private float m_pageBreakSkipDelay = 0.66f;

    private TypingComplete m_callback = null;

    private Text            m_text;
    private IEnumerator     m_typing;
    private Page            m_page;
    /// <summary>
    /// The last opening tag seen. It is carried into the next page's text so styling continues
    /// across a page break.
    /// </summary>
    private string          m_commandStart = string.Empty;
    /// <summary>
    /// The closing tag that matches m_commandStart. It is appended to every display update so an
    /// unclosed tag still renders.
    /// </summary>
    private string          m_commandEnd = string.Empty;
    private string          m_totalStr;
    /// <summary>
    /// The offset in m_totalStr where the next page begins, advanced by Type.
    /// </summary>
    private int             m_strIdx;

    private bool            m_canSkip = false;
    private bool            m_skip;
    private float           m_currentLineBreakDelay;

    public bool CanSkip
    {
        get { return m_canSkip; }
    }

    public bool IsSkipping
    {
        get { return m_skip; }
    }

    public bool IsComplete
    {
        // Reads m_totalStr, so this is only valid after TypeText has run.
        get { return m_strIdx == m_totalStr.Length; }
    }

    private void Awake()
    {
        m_text = gameObject.GetComponent<Text>();
    }

    /// <summary>
    /// Lays out all remaining text in the Text component and forces a canvas update so
    /// cachedTextGenerator reflects it. It then slices that text into lines by their start indices
    /// until characterCountVisible, the count that fits, is reached.
    /// </summary>
    private Page GetPage( string str, int startIdx )
    {
        string trimString = str.Substring( startIdx );
        m_text.text = trimString; // display text at once
        Canvas.ForceUpdateCanvases(); // make sure Unity has time to render
        List<string> lines = new List<string>();
        int totalLength = 0;

        for( int i = 0; i < m_text.cachedTextGenerator.lineCount; i++ )
        {
            string lineStr = string.Empty;
            int startIndex = m_text.cachedTextGenerator.lines[i].startCharIdx;
            int length = 0;
            if( i + 1 < m_text.cachedTextGenerator.lineCount )
            {
                // Measuring to the next line's start keeps any trailing space or newline in this
                // line.
                length = m_text.cachedTextGenerator.lines[i + 1].startCharIdx - startIndex;
            }
            else
            {
                length = trimString.Length - startIndex;
            }
            // this is required to stop our page string being too long
            if( totalLength + length >= m_text.cachedTextGenerator.characterCountVisible )
            {
                // Trims the last line so the lines total exactly the visible count. With 50
                // visible characters, a 15-character line starting at 40 is cut to 10.
                length = m_text.cachedTextGenerator.characterCountVisible - startIndex;
            }
            lineStr = trimString.Substring( startIndex, length );
            lines.Add( lineStr );
            totalLength += length;
            // stop building our lines
            if( totalLength >= m_text.cachedTextGenerator.characterCountVisible )
            {
                break;
            }
        }

        // Cleared so the measuring pass never shows; Type rebuilds the display from empty.
        m_text.text = string.Empty;

        // m_pageStr holds the same visible span as the lines combined. Type reads tags from it by
        // page offset.
        return new Page()
        {
            m_lines = lines.ToArray(),
            m_pageStr = str.Substring( startIdx, m_text.cachedTextGenerator.characterCountVisible )
        };
    }
 
    public void TypeText( string str, bool extendedNewLinePause, TypingComplete callback )
    {
        // Stops any earlier typing so two coroutines never write to the same Text.
        if( m_typing != null )
        {
            StopCoroutine( m_typing );
        }
        if( extendedNewLinePause )
        {
            m_currentLineBreakDelay = m_extendedLineBreakDelay;
        }
        else
        {
            m_currentLineBreakDelay = m_lineBreakDelay;
        }
        // Tag state is reset so a new string does not start with the previous string's styling.
        m_commandStart = string.Empty;
        m_commandEnd = string.Empty;
        m_skip = false;
        m_totalStr = str;
        m_strIdx = 0;

        m_callback = callback;

        NextPage();
    }

    public void Skip()
    {
        if( !CanSkip )
        {
            return;
        }

        m_skip = true;
    }

    /// <summary>
    /// The page starts at m_strIdx, so calling this after Type finishes continues where the last
    /// page ended.
    /// </summary>
    public void NextPage()
    {
        m_page = GetPage( m_totalStr, m_strIdx );
        m_typing = Type( m_page );
        StartCoroutine( m_typing );
    }

    IEnumerator Type( Page page )
    {
        m_text.text = string.Empty;
        // Skip is honoured only while this coroutine is typing.
        m_canSkip = true;
        int totalLength = 0;
        string text = m_commandStart; // we start off the next canvas with the command already running
        // Set after each plain character, so it stays false only when a line ended with an
        // explicit newline. Wrapped lines get a newline added below, and explicit breaks do not
        // get a second one.
        bool needsNewLine = true;
        // Counts characters since the last wait. While skipping, only every fifth character waits,
        // so 20 skipped characters cost 4 delays instead of 20.
        int m_skipCount = 0;

        foreach( string line in page.m_lines )
        {
            char[] chars = line.ToCharArray();
            int idx = 0;
            while( idx < chars.Length )
            {
                // Typing holds while the UI is in any state other than InGame or MissionBrief.
                // Realtime waits are used so delays ignore Time.timeScale.
                while( Game.Instance.UIController.CurrentState != UIController.State.InGame &&
                        Game.Instance.UIController.CurrentState != UIController.State.MissionBrief )
                {
                    yield return null;
                }

                // remove markup commands before adding to text
                if( chars[idx] == '<' )
                {
                    // The tag is read from m_pageStr at offset totalLength, so totalLength must
                    // match the page characters consumed so far.
                    string command = page.m_pageStr;
                    int closeIdx = command.IndexOf( ">", totalLength );
                    if( closeIdx != -1 )
                    {
                        command = command.Substring( totalLength, (closeIdx + 1 - totalLength) );
                        // idx jumps to the tag's '>', and totalLength gains the same amount plus
                        // one below. For "<b>" both advance by 2 here, and totalLength reaches the
                        // full 3 after the later increment.
                        idx += command.Length - 1;
                        totalLength += (command.Length - 1);
                        text += command;
                        // A tag equal to the expected close ends the style; any other tag becomes
                        // the open one. Only one level is tracked, so "<color=red>" sets
                        // "</color>" and a later "</color>" clears both.
                        if( command != m_commandEnd )
                        {
                            m_commandStart = command;
                            m_commandEnd = GetCommandEnd( command );
                        }
                        else
                        {
                            m_commandStart = string.Empty;
                            m_commandEnd = string.Empty;
                        }
                        m_text.text = text + m_commandEnd; // append the end of the text for unclosed tags 
                        totalLength++;
                        m_skipCount++;
                        // While skipping, sound and a character delay come every fifth character.
                        // Otherwise a newline gets the line-break delay, a space gets no wait, and
                        // anything else gets sound and a character delay.
                        if( !m_skip || m_skipCount >= 5 )
                        {
                            if( m_skip )
                            {
                                MasterAudio.PlaySound( Game.Instance.UIController.Dialog.SFXTyping );
                                yield return new WaitForSecondsRealtime( m_characterDelay );
                            }
                            else if( chars[idx] == '\n' )
                            {
                                yield return new WaitForSecondsRealtime( m_currentLineBreakDelay );
                            }
                            else if( chars[idx] != ' ' )
                            {
                                MasterAudio.PlaySound( Game.Instance.UIController.Dialog.SFXTyping );
                                yield return new WaitForSecondsRealtime( m_characterDelay );
                            }
                            m_skipCount = 0;
                        }
                    }
                }
                else
                {
                    // Only a character that is itself a newline marks the line as explicitly
                    // broken.
                    if( chars[idx] == '\n' )
                    {
                        needsNewLine = false;
                    }
                    else
                    {
                        needsNewLine = true;
                    }
                    text += chars[idx];
                    m_text.text = text + m_commandEnd; // append the end of the text for unclosed tags 
                    totalLength++;
                    m_skipCount++;
                    if( !m_skip || m_skipCount >= 5 )
                    {
                        if( m_skip )
                        {
                            MasterAudio.PlaySound( Game.Instance.UIController.Dialog.SFXTyping );
                            yield return new WaitForSecondsRealtime( m_characterDelay );
                        }
                        else if( chars[idx] == '\n' )
                        {
                            yield return new WaitForSecondsRealtime( m_currentLineBreakDelay );
                        }
                        else if( chars[idx] != ' ' )
                        {
                            MasterAudio.PlaySound( Game.Instance.UIController.Dialog.SFXTyping );
                            yield return new WaitForSecondsRealtime( m_characterDelay );
                        }
                        m_skipCount = 0;
                    }
                }

                idx++;
            }

            if( needsNewLine )
            {
                // The added newline is not counted in totalLength, so m_strIdx stays aligned with
                // the source string.
                text += '\n';
            }
            
            m_text.text = text + m_commandEnd; // append the end of the text for unclosed tags 
        }

        if( m_skip )
        {
            // After a skipped page, a short hold keeps the finished text readable before the
            // callback.
            yield return new WaitForSecondsRealtime( m_pageBreakSkipDelay );
        }
        // For plain text, a 120-character string with 50 visible per page starts pages at 0, 50
        // and 100. IsComplete becomes true after the third.
        m_strIdx += totalLength;
        // Cleared before the callback, so a Skip between pages is ignored.
        m_canSkip = false;
        m_skip = false;

        if( m_callback != null )
        {
            m_callback( IsComplete );
        }
    }

    /// <summary>
    /// Maps an opening color, size, b or i tag to its closing tag. Any other tag, including closing
    /// tags, gives an empty string.
    /// </summary>
    string GetCommandEnd( string command )
    {
        if( command.Contains( "<color" ) )
        {
            return "</color>";
        }
        else if( command.Contains( "<size" ) )
        {
            return "</size>";
        }
        else if( command.Contains( "<b>" ) )
        {
            return "</b>";
        }
        else if( command.Contains( "<i>" ) )
        {
            return "</i>";
        }

        return string.Empty;
    }

    /// <summary>
    /// One laid-out page: its wrapped lines and the exact source span they cover.
    /// </summary>
    private class Page
    {
        public string[] m_lines;
        public string m_pageStr;
    }
}

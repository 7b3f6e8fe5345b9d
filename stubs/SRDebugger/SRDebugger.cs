// Stand-in for SRDebugger (SRDebug, SROptions, namespace SRF): the debug panel is a visible flag, options are plain properties, nothing is drawn.
namespace SRF
{
	internal static class SRFPlaceholder { }
}

namespace SRDebugger
{
	public class DebugService
	{
		public bool IsDebugPanelVisible { get; private set; }
		public void ShowDebugPanel(bool requireEntryCode = true) { IsDebugPanelVisible = true; }
		public void HideDebugPanel() { IsDebugPanelVisible = false; }
	}

	public class OptionsTabController
	{
		int m_selected = -1;
		public void SetSelectionModeEnabled(bool enabled) { }
		public int SelectedOption() { return m_selected; }
		public void SelectFirstOption() { m_selected = 0; }
		public void ToggleOptionPinned() { SRDebug.PinnedUI.TogglePinnedOption(m_selected); }
	}

	// Remembers which options are pinned; no pinned option has a UI object here.
	public class PinnedUIService
	{
		readonly System.Collections.Generic.HashSet<int> m_pinned = new System.Collections.Generic.HashSet<int>();
		public object GetPinnedOptionUI(int index) { return null; }
		public void TogglePinnedOption(int index) { if (!m_pinned.Remove(index)) m_pinned.Add(index); }
	}
}

public static class SRDebug
{
	public static readonly SRDebugger.DebugService Instance = new SRDebugger.DebugService();
	public static readonly SRDebugger.OptionsTabController OptionsTabController = new SRDebugger.OptionsTabController();
	public static readonly SRDebugger.PinnedUIService PinnedUI = new SRDebugger.PinnedUIService();
	public static void Save() { }
}

public class SROptions
{
	public static readonly SROptions Current = new SROptions();
	public bool GodMode { get; }
	public bool BulletProof { get; }
	public bool PlayerInvisible { get; }
	public bool UnlimitedShift { get; }
	public bool LantarelStrength { get; }
}

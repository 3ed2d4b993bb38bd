/// <summary>
/// Declares no members, so all its behavior comes from PopupBase&lt;ConnectingPopup&gt;.
/// </summary>
public class ConnectingPopup : PopupBase<ConnectingPopup>
{
}

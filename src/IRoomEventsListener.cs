/// <summary>
/// Receives the outcomes of creating, joining and leaving rooms; each failure carries a short
/// return code and a message.
/// </summary>
public interface IRoomEventsListener
{
    void OnCreatedRoom();
    void OnCreateRoomFailed(short returnCode, string message);
    void OnJoinedRoom();
    void OnJoinRoomFailed(short returnCode, string message);
    void OnJoinRandomFailed(short returnCode, string message);
    void OnLeftRoom();
}

/*
 * The ways a player can ask RoomManager.JoinPrivateRoom into the room its password names. A player
 * joins the room, or creates it when nobody waits there yet; a spectator only joins a room that
 * already exists. The mode is also published as the player's "roomMode" custom property, so the
 * other clients in the room can tell a spectator apart.
 */
public static class RoomMessages {
    public const string ROOM_MODE_PLAYER = "player";
    public const string ROOM_MODE_SPECTATOR = "spectator";
}

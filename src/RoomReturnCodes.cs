/*
 * Turns the return code of a failed Photon create or join into a localized text from the ERRORS
 * sheet, which callers place into their own failure message. The numbers are Photon's error codes
 * (ErrorCode in Photon Realtime); any other code gets a generic text that names the code.
 */
public static class RoomReturnCodes
{
    public const short GAME_ID_ALREADY_EXISTS = 32766;
    public const short GAME_FULL = 32765;
    public const short GAME_CLOSED = 32764;
    public const short SERVER_FULL = 32762;
    public const short NO_RANDOM_MATCH_FOUND = 32760;
    public const short GAME_DOES_NOT_EXIST = 32758;
    public const short MAX_CCU_REACHED = 32757;

    private const string SHEET = "ERRORS";

    public static string GetLocalizedMessage(short returnCode)
    {
        switch (returnCode)
        {
            case GAME_ID_ALREADY_EXISTS:
                return Language.Get("ER_ROOM_ALREADY_EXISTS", SHEET);
            case GAME_FULL:
                return Language.Get("ER_ROOM_FULL", SHEET);
            case GAME_CLOSED:
                return Language.Get("ER_ROOM_CLOSED", SHEET);
            case SERVER_FULL:
                return Language.Get("ER_SERVER_FULL", SHEET);
            case NO_RANDOM_MATCH_FOUND:
                return Language.Get("ER_NO_MATCH_FOUND", SHEET);
            case GAME_DOES_NOT_EXIST:
                return Language.Get("ER_ROOM_NOT_FOUND", SHEET);
            case MAX_CCU_REACHED:
                return Language.Get("ER_MAX_PLAYERS_REACHED", SHEET);
            default:
                return string.Format(Language.Get("ER_ROOM_UNKNOWN", SHEET), returnCode);
        }
    }
}

/*
 * Defines shared string constants, grouped by name prefix into navigation (GOTO_), UI update
 * (UI_UPDATA_) and network or state notifications. It also defines a family of delegate types
 * whose names give the return type first and then the parameter types, so Void_Int_Int takes two
 * ints and returns nothing.
 */
using System;

namespace Welvavex.Base.Util
{
    public static class EventDef
    {
        /// <summary>
        /// A constant's value, not its name, is what ends up at each use site, and several values
        /// differ from their names: GOTO_HOME holds "onGotoGame" and eQuitGame holds "eQuiteGame".
        /// </summary>
        public const string GOTO_HOME = "onGotoGame";
        public const string GOTO_FIRSTLOGIN = "SERVER_FIRST_LOGIN";
        public const string GOTO_BATTLE = "battle";
        public const string GOTO_OpenShop = "openshop";
        public const string GOTO_friendInfo = "friendInfo";
        public const string GOTO_OpenHomeRes = "OpenHomeRes";

        public const string UI_UPDATA_NETERROR = "errorNet";
        public const string UI_UPDATA_NETHINT = "nethint";
        public const string UI_UPDATA_OUTOName = "OUTOName";
        public const string UI_UPDATA_CheckPing = "CheckPing";
        public const string UI_UPDATA_server = "OnUpdataServers";
        public const string SAVE_FORM_OK = "SaveFormOk";
        public const string UI_UPDATA_SHOP = "updataShop";
        public const string UI_UPDATA_applyfriend = "applyfriend";
        public const string UI_UPDATA_friendlist = "friendlist";

        public const string NOTIFF_NETSTATE = "NETSTATE";
        public const string eCheckVerOk = "eCheckVerOk";
        public const string eQuitGame = "eQuiteGame";
        public const string UI_WAITING_BLOCK_OPEN = "open_waitingblock";
        public const string UI_WAITING_BLOCK_CLOSE = "close_waitingblock";
        public const string NET_PING = "NET_PING";
        public const string NET_CHANGESTAGE = "NET_CHANGESTAGE";
        public const string SERVER_CLOSE_SOCKET = "SERVER_CLOSE_SOCKET";
        public const string SEND_SOCKET_EVENT = "SEND_SOCKET_EVENT";
    }

    /// <summary>
    /// Bool_Void, String_Void and Int_Void are the only delegates here that return a value; every
    /// other one returns void.
    /// </summary>
    public delegate bool Bool_Void();

    public delegate void Void_Bool(bool bo);

    /// <summary>
    /// Void_GameObject is the only delegate tied to a UnityEngine type.
    /// </summary>
    public delegate void Void_GameObject(UnityEngine.GameObject go);

    public delegate void Void_Int(int a);

    public delegate void Void_Int_Int(int a, int b);

    public delegate void Void_Int_Int_Int(int a, int b, int c);

    public delegate void Void_Object(System.Object obj);

    public delegate void Void_String(string str);

    /// <summary>
    /// Takes a string and then a bool; unlike its neighbours, the name has no underscore between
    /// the two parameter types.
    /// </summary>
    public delegate void Void_StringBool(string str, bool bo);

    public delegate void Void_String_Int(string s, int a);

    public delegate void Void_String_String(string a, string b);

    public delegate void Void_Void();

    public delegate string String_Void();

    public delegate int Int_Void();
}

/* Stand-in for the keyboard functions of Windows' user32.dll that KeyUtils calls, for the US
   keyboard's printable ASCII keys. Built into libuser32.so, where Mono looks for user32.dll. */

static const char Unshifted[] = "abcdefghijklmnopqrstuvwxyz0123456789 ;=,-./`[\\]'";
static const char Shifted[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZ)!@#$%^&*(\0:+<_>?~{|}\"";

/* The virtual key of the key at index i of the tables above. */
static int KeyAt(int i)
{
    static const unsigned char Oem[] = { 0x20, 0xBA, 0xBB, 0xBC, 0xBD, 0xBE, 0xBF, 0xC0, 0xDB, 0xDC, 0xDD, 0xDE };
    if (i < 26)
        return 'A' + i;
    if (i < 36)
        return '0' + i - 26;
    return Oem[i - 36];
}

/* The low byte is the virtual key, the high byte's bit 0 is shift; -1 for a character without a key. */
short VkKeyScan(char ch)
{
    for (int i = 0; i < (int)sizeof(Unshifted) - 1; i++)
    {
        if (Unshifted[i] == ch)
            return (short)KeyAt(i);
        if (Shifted[i] == ch && ch != 0)
            return (short)(0x100 | KeyAt(i));
    }
    return -1;
}

/* Map type 2 turns a virtual key into its unshifted character, letters upper case; 0 otherwise. */
int MapVirtualKey(unsigned int code, unsigned int mapType)
{
    if (mapType != 2)
        return 0;
    for (int i = 0; i < (int)sizeof(Unshifted) - 1; i++)
        if (KeyAt(i) == (int)code)
            return i < 26 ? Unshifted[i] - 'a' + 'A' : Unshifted[i];
    return 0;
}

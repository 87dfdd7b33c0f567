/*
 * Converts between characters and Windows Forms Keys values through user32 keyboard-layout calls.
 * CharToVirtualKey looks up the key that types a character on the current layout and adds modifier
 * flags unless asked to strip them. VirtualKeyToChar maps back, choosing case from the Shift flag.
 * Both fall back to a plain cast when the native call throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CefSharpServer.Utils
{
  public static class KeyUtils
  {
    [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
    static extern int MapVirtualKey(uint uCode, uint uMapType);

    [DllImport("user32.dll", EntryPoint = "VkKeyScan")]
    static extern short VkKeyScan(char ch);

    public static Keys CharToVirtualKey(char ch, bool stripModifiers = false)
    {
      try
      {
        short vkKey = VkKeyScan(ch);
        // -1 means no key on this layout types the character.
        if(vkKey == -1)
          return (Keys)ch;
        // The low byte is the key code and the high byte holds shift state bits: 1 Shift, 2
        // Control, 4 Alt; for example 0x0141 becomes key 0x41 with Shift added.
        Keys vk = (Keys)(vkKey & 0xFF);
        if(!stripModifiers)
        {
          int modifiers = vkKey >> 8;
          if((modifiers & 1) != 0)
            vk |= Keys.Shift;
          if((modifiers & 2) != 0)
            vk |= Keys.Control;
          if((modifiers & 4) != 0)
            vk |= Keys.Alt;
        }
        return vk;
      }
      catch
      {
        return (Keys)ch;
      }
    }

    public static char VirtualKeyToChar(Keys key)
    {
      try
      {
        // Map type 2 returns the key's unshifted character, which is why case is set afterwards
        // from the Shift flag alone.
        var ch = (char)MapVirtualKey((uint)StripModifiers(key), 2);
        if(key.HasFlag(Keys.Shift))
          ch = char.ToUpper(ch);
        else
          ch = char.ToLower(ch);
        return ch;
      }
      catch
      {
        return (char)key;
      }
    }

    public static Keys StripModifiers(Keys Key)
    {
      return (Key & Keys.KeyCode);
    }
  }
}

/*
 * Reads whether each of the three mouse buttons is down through GetKeyState and packs the result
 * into one small bitmask.
 */
using System.Runtime.InteropServices;

namespace stereoToolset
{
    public class stereoMouseCapt
    {
        const int VK_LBUTTON = 0x01;
        const int VK_RBUTTON = 0x02;
        const int VK_MBUTTON = 0x04;
        const int KEY_PRESSED = 0x0080;

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern short GetKeyState(int virtualKeyCode);

        public int IsPressed(int key)
        {
            return GetKeyState(key) & KEY_PRESSED;
        }

        /// <summary>
        /// IsPressed yields only 0 or 128, so the shifts map the left button to 4, VK_MBUTTON to 2
        /// and the right button to 1. For example, left and right held together give 5.
        /// </summary>
        public int MouseButtons()
        {
            int mouseButtons = 0;
            mouseButtons += (IsPressed(VK_LBUTTON) >> 5);
            mouseButtons += (IsPressed(VK_MBUTTON) >> 6);
            mouseButtons += (IsPressed(VK_RBUTTON) >> 7);
            return mouseButtons;
        }

    }
}

/*
 * Holds a key binding as a key code plus Alt, Ctrl and Shift flags. The empty constructor lets an
 * instance be built first and filled through its setters.
 */
namespace SharedLibrary
{
    public class KeyBindSave
    {

        public KeyBindSave()
        {
        }

        public KeyBindSave(int keyCode, bool useAlt, bool useCtrl, bool useShift)
        {
            KeyCode = keyCode;
            UseAlt = useAlt;
            UseCtrl = useCtrl;
            UseShift = useShift;
        }

        public int KeyCode { get; set; }
        public bool UseAlt { get; set; }
        public bool UseCtrl { get; set; }
        public bool UseShift { get; set; }

    }
}

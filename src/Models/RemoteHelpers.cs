/*
 * Turns a remote-control button into an integer command code through a fixed lookup table. One
 * static method switches over RemoteButton and returns a constant for each handled button, with no
 * shared state, so calls need no order or setup.
 */
namespace Renravio.Core.Sub.Models
{
    using Renravio.Core.Sub.Services.RenravioBackend;
    using RenravioHelpers;
    using RenravioInterfaces.Remotes;
    using System.Text.Json;

    /// <summary>
    /// Has only a static member and no fields, so callers never need an instance.
    /// </summary>
    public class RemoteHelpers
    {

        /// <summary>
        /// Returns the button's code, or 0x00 when the switch has no case for it, including
        /// integers cast to RemoteButton. The 36 handled buttons get 36 distinct codes between 0x65
        /// and 0x8E, none of them 0x00, so a zero result alone shows the button was unmapped.
        /// </summary>
        public static int MapButtonPressToDigitalCommand(RemoteButton button)
        {
            // Every case returns at once and none falls through, so the order of the cases never
            // changes the result.
            switch (button)
            {
                case RemoteButton.BTN_POWER:
                    {
                        return 0x8D;
                    }
                case RemoteButton.BTN_MUTE:
                    {
                        return 0x83;
                    }
                case RemoteButton.BTN_VOLUME_UP:
                    {
                        return 0x84;
                    }
                case RemoteButton.BTN_VOLUME_DOWN:
                    {
                        return 0x85;
                    }
                // The four mode buttons take the consecutive codes 0x86 to 0x89, and the two
                // destination buttons below continue with 0x8A and 0x8B.
                case RemoteButton.BTN_ENTERTAINMENT_MODE:
                    {
                        return 0x86;
                    }
                case RemoteButton.BTN_ZONE_MODE:
                    {
                        return 0x87;
                    }
                case RemoteButton.BTN_SCENES_MODE:
                    {
                        return 0x88;
                    }
                case RemoteButton.BTN_PARTY_MODE:
                    {
                        return 0x89;
                    }
                case RemoteButton.BTN_GOTO_TOWN:
                    {
                        return 0x8A;
                    }
                case RemoteButton.BTN_GOTO_HOME:
                    {
                        return 0x8B;
                    }
                // Scheduler leaves that run: its 0x70 sits among the lower codes used by menu and
                // navigation buttons.
                case RemoteButton.BTN_GOTO_SCHEDULER:
                    {
                        return 0x70;
                    }
                case RemoteButton.BTN_LIGHTS_MENU:
                    {
                        return 0x8C;
                    }
                case RemoteButton.BTN_WARDROBE:
                    {
                        return 0x6B;
                    }
                case RemoteButton.BTN_SHADES_MENU:
                    {

                        return 0x7E;
                    }
                case RemoteButton.BTN_MAIN_MENU:
                    {
                        return 0x6A;
                    }
                case RemoteButton.BTN_PRESETS_MENU:
                    {
                        return 0x6E;
                    }
                case RemoteButton.BTN_PREVIOUS:
                    {
                        return 0x65;
                    }
                case RemoteButton.BTN_BACK:
                    {
                        return 0x72;
                    }
                case RemoteButton.BTN_FORWARD:
                    {
                        return 0x66;
                    }
                case RemoteButton.BTN_ENTER:
                    {
                        return 0x6F;
                    }
                // The direction codes are not in sequence (up 0x81, down 0x7F, left 0x82, right
                // 0x75), so one cannot be derived from another by adding an offset.
                case RemoteButton.BTN_UP:
                    {
                        return 0x81;
                    }
                case RemoteButton.BTN_DOWN:
                    {
                        return 0x7F;
                    }
                case RemoteButton.BTN_LEFT:
                    {
                        return 0x82;
                    }
                case RemoteButton.BTN_RIGHT:
                    {
                        return 0x75;
                    }
                case RemoteButton.BTN_EXIT:
                    {
                        return 0x78;
                    }
                case RemoteButton.BTN_PLAY_PAUSE:
                    {
                        return 0x6C;
                    }
                case RemoteButton.BTN_STOP:
                    {
                        return 0x6D;
                    }
                case RemoteButton.BTN_SOURCE_MENU:
                    {
                        return 0x7C;
                    }
                case RemoteButton.BTN_CLIMATE_MENU:
                    {
                        return 0x7D;
                    }
                case RemoteButton.BTN_FIREPLACE_UP:
                    {
                        return 0x7B;
                    }
                case RemoteButton.BTN_FIREPLACE_DOWN:
                    {
                        return 0x77;
                    }
                // Open and close use the adjacent codes 0x73 and 0x74, preset and play use 0x79
                // and 0x7A, and save stands apart at 0x8E.
                case RemoteButton.BTN_SHADE_OPEN:
                    {
                        return 0x73;
                    }
                case RemoteButton.BTN_SHADE_CLOSE:
                    {
                        return 0x74;
                    }
                case RemoteButton.BTN_SHADE_PRESET:
                    {
                        return 0x79;
                    }
                case RemoteButton.BTN_SHADE_PLAY:
                    {
                        return 0x7A;
                    }
                case RemoteButton.BTN_SHADE_SAVE:
                    {
                        return 0x8E;
                    }
                // Any value without a case lands here. A newly handled button needs a code not
                // already used, or callers could not tell it apart from another button.
                default:
                    {
                        return 0x00;
                    }
            }
        }

    }
}

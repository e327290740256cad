/*
 * Converts a text-size category into a font size for the kind of device the app runs on, so one
 * category grows from phone to tablet to desktop and TV. GetFontSize is static and keeps no state:
 * callers pass an F_Size and get back a double picked by the device idiom first and the category
 * second.
 */
using Xamarin.Forms;

class CFont
{
    /// <summary>
    /// Declaration order does not follow size, since Items is smaller than GameText on every idiom;
    /// GetFontSize matches each member by name, not by its numeric value.
    /// </summary>
    public enum F_Size
	{
        SmallInfo,
		NormalInfo,
        GameText,
        Title,
        Items,
        Mega,
        Huge
    }

    public static double GetFontSize(F_Size fs)
    {
        // Returned unchanged when fs matches no branch, such as an integer cast to F_Size outside
        // the declared members.
        double ret_value = 14;

        switch (Device.Idiom)
        {
            case TargetIdiom.Phone:

                    // On phones, Items and NormalInfo share the same size of 12.
                    if (fs == F_Size.SmallInfo) { ret_value = 11; }
                    else if (fs == F_Size.NormalInfo) { ret_value = 12; }
                    else if (fs == F_Size.Items) { ret_value = 12; }
                    else if (fs == F_Size.GameText) { ret_value = 14; }
                    else if (fs == F_Size.Title) { ret_value = 16; }
                    else if (fs == F_Size.Mega) { ret_value = 18; }
                    else if (fs == F_Size.Huge) { ret_value = 22; }

                break;
            // Unsupported falls through to the tablet sizes, so Title on an unsupported idiom
            // yields 34, the same as on a tablet.
            case TargetIdiom.Unsupported:
            case TargetIdiom.Tablet:

                    if (fs == F_Size.SmallInfo) { ret_value = 14; }
                    else if (fs == F_Size.NormalInfo) { ret_value = 20; }
                    else if (fs == F_Size.Items) { ret_value = 24; }
                    else if (fs == F_Size.GameText) { ret_value = 28; }
                    else if (fs == F_Size.Title) { ret_value = 34; }
                    else if (fs == F_Size.Mega) { ret_value = 38; }
                    else if (fs == F_Size.Huge) { ret_value = 44; }

                break;
            case TargetIdiom.Desktop:

                    if (fs == F_Size.SmallInfo) { ret_value = 20; }
                    else if (fs == F_Size.NormalInfo) { ret_value = 24; }
                    else if (fs == F_Size.Items) { ret_value = 28; }
                    else if (fs == F_Size.GameText) { ret_value = 32; }
                    else if (fs == F_Size.Title) { ret_value = 42; }
                    else if (fs == F_Size.Mega) { ret_value = 46; }
                    else if (fs == F_Size.Huge) { ret_value = 54; }

                break;
            // TV uses the desktop sizes except Items at 26 and GameText at 28.
            case TargetIdiom.TV:

                    if (fs == F_Size.SmallInfo) { ret_value = 20; }
                    else if (fs == F_Size.NormalInfo) { ret_value = 24; }
                    else if (fs == F_Size.Items) { ret_value = 26; }
                    else if (fs == F_Size.GameText) { ret_value = 28; }
                    else if (fs == F_Size.Title) { ret_value = 42; }
                    else if (fs == F_Size.Mega) { ret_value = 46; }
                    else if (fs == F_Size.Huge) { ret_value = 54; }

                break;
            // Any idiom not named above gets the phone sizes.
            default:
                    if (fs == F_Size.SmallInfo) { ret_value = 11; }
                    else if (fs == F_Size.NormalInfo) { ret_value = 12; }
                    else if (fs == F_Size.Items) { ret_value = 12; }
                    else if (fs == F_Size.GameText) { ret_value = 14; }
                    else if (fs == F_Size.Title) { ret_value = 16; }
                    else if (fs == F_Size.Mega) { ret_value = 18; }
                    else if (fs == F_Size.Huge) { ret_value = 22; }
                break;
        }
        return ret_value;
    }
}

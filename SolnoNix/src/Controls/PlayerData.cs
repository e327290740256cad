/*
 * Holds one player's Index, AvatarIndex and Name as plain read-write properties; AvatarIndex
 * starts at 2, the lowest avatar number NewPlayerItem's arrows allow.
 */
using Xamarin.Forms;

namespace SolnoNix.Controls
{
    public class PlayerData
    {
        private int m_Index;
        private int m_AvatarIndex = 2;

        public int Index
        {
            set { m_Index = value; }
            get { return m_Index; }
        }

        public int AvatarIndex
        {
            set { m_AvatarIndex = value; }
            get { return m_AvatarIndex; }
        }

        public string Name { set; get; }

        public PlayerData()
        {

        }
    }
}

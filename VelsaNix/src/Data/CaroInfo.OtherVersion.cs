namespace VelsaNix.Data
{
    /// <summary>
    /// This class store caro info of a buddy
    /// </summary>
    public class CaroInfo
    {
        /// <summary>
        /// Caro player1 of a buddy
        /// </summary>
        private string[] m_Player1;
        /// <summary>
        /// Caro player2 of a buddy
        /// </summary>
        private string[] m_Player2;
        /// <summary>
        /// Caro view of a buddy
        /// </summary>
        private int[] m_view;
        private string[] m_GameID;

        /// <summary>
        /// Create CaroInfo
        /// </summary>
        /// <param name="player1">Array of Caro player1 of a buddy</param>
        /// <param name="player2">Array of Caro player2 of a buddy</param>
        public CaroInfo(string[] GameID, string[] player1, string[] player2, int[] view)
        {
            // The arrays are stored as passed, not copied, so changes made by the caller or
            // through the getters are seen by every holder of this info.
            this.m_Player1 = player1;
            this.m_Player2 = player2;
            this.m_view = view;
            this.m_GameID = GameID;
        }

        /// <summary>
        /// Get ID of caro game
        /// </summary>
        /// <returns>Array of ID</returns>
        public string[] getGameID()
        {
            return m_GameID;
        }

        /// <summary>
        /// Get caro player1 of this info
        /// </summary>
        /// <returns></returns>
        public string[] getPlayer1()
        {
            return m_Player1;
        }

        /// <summary>
        /// Get caro player2 of this info
        /// </summary>
        /// <returns></returns>
        public string[] getPlayer2()
        {
            return m_Player2;
        }

        public int[] getView()
        {
            return m_view;
        }
    }
}

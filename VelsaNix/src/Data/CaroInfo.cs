/*
 * Stores four arrays (game IDs, first players, second players and view values) from the
 * constructor; each getter returns the stored array itself.
 */
using VelsaNix.Controls;
namespace VelsaNix.Data
{
    class CaroInfo
    {
		private string[] m_Player1;
		private string[] m_Player2;
		private int[] m_view;
		private string[] m_GameID;
		public CaroInfo(string[] GameID,string[] player1, string[] player2, int[] view)
		{
			m_Player1 = player1;
			m_Player2 = player2;
			m_view = view;
			m_GameID = GameID;
		}
		public string[] getGameID()
		{
			return m_GameID;
		}
		public string[] getPlayer1()
		{
			return m_Player1;
		}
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

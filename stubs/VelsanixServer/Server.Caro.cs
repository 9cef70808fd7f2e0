// Caro (five in a row) of the Velsanix server stand-in (see Server.cs): a plain game server that keeps
// each game (id, X = inviter, O = invitee, board, player to move, viewers) and relays between the
// clients. The client sends on CommandType 25 and reads on 1 (ChatHandler). The board a viewer gets
// (1111,1) is in the layout the client's own new class VelsaNix/src/Data/CaroTable.cs reads, a
// choice shared by the two: 400 bytes, row by row, byte [y * 20 + x] = 0 empty, 1 X, 2 O.
using System;
using System.Collections.Generic;
using VelsaNix.Networking;

namespace VelsanixServer
{
	public partial class Server
	{
		#region Caro numbers
		public const int CMD_GAME = 25;
		public const int CARO_INVITE = 1089;        // client: opponent
		public const int CARO_INVITED = 1091;       // server: gameID, inviter
		public const int CARO_ANSWER = 1092;        // client: gameID, agree
		public const int CARO_CREATED = 1093;       // server: gameID
		public const int CARO_JOIN_ANSWER = 1094;   // server: gameID, who, agree
		public const int CARO_TURN = 1095;          // server: gameID, player, seconds
		public const int CARO_PLAYERS = 1096;       // server: gameID, n, X, O, viewers
		public const int CARO_MOVED = 1097;         // server: gameID, mover, x, y, 1 X / 2 O
		public const int CARO_MOVE = 1098;          // client: gameID, x, y
		public const int CARO_MOVE_AND_WIN = 1099;  // client: gameID, x, y, dx, dy
		public const int CARO_FINISH = 1100;        // server: gameID, winner
		public const int CARO_SKIP = 1101;          // client: gameID
		public const int CARO_QUIT = 1102;          // client: gameID
		public const int CARO_REQUEST_DRAW = 1103;  // client: gameID; server: gameID, requester
		public const int CARO_DRAW_ASKED = 1104;    // server: gameID, requester (to the asked); gameID, asked (the draw, to the others)
		public const int CARO_ACCEPT_DRAW = 1105;   // client: gameID
		public const int CARO_LIST = 1106;          // client: (empty)
		public const int CARO_PLAYING_LIST = 1107;  // server: n, ids, X, O, viewer counts
		public const int CARO_VIEW = 1108;          // client: gameID
		public const int CARO_VIEW_OK = 1109;       // server: gameID
		public const int CARO_VIEW_DENIED = 1110;   // server: (empty)
		public const int CARO_BOARD = 1111;         // server: gameID, board bytes
		public const int CARO_CHAT = 1112;          // both: nick, gameID, text
		public const int CARO_SIZE = 20;
		/// <summary>Seconds of a turn; a skip is taken only once they are (nearly) over, since every client sends one.</summary>
		public const int CARO_TURN_SECONDS = 30;
		#endregion

		public class CaroGame
		{
			public string ID;
			public string X;
			public string O;
			public byte[] Board = new byte[CARO_SIZE * CARO_SIZE];
			public string ToMove;
			public DateTime TurnStart;
			public bool Running;
			public bool Finished;
			/// <summary>Player who asked for a draw, null when none.</summary>
			public string DrawAsker;
			public List<string> Viewers = new List<string>();

			public string Other(string player)
			{
				return player == X ? O : X;
			}

			public bool IsPlayer(string user)
			{
				return user == X || user == O;
			}
		}

		private readonly Dictionary<string, CaroGame> m_games = new Dictionary<string, CaroGame>();
		private int m_lastGameID = 0;

		partial void HandleCaro(Session s, Message m, ref bool handled)
		{
			if (m.CommandType != CMD_GAME || s.User == null)
				return;
			handled = true;
			if (m.Type == CARO_INVITE)
			{
				CaroGame g = new CaroGame();
				g.ID = (++m_lastGameID).ToString();
				g.X = s.User;
				g.O = ReadStr(m).ToLower();
				m_games[g.ID] = g;
				s.Send(Msg(CARO_CREATED, CMD_CHAT, g.ID));
				// Offline, or ignoring the inviter: the inviter sees a refusal.
				if (IsBlocked(g.X, g.O) || !SendTo(g.O, Msg(CARO_INVITED, CMD_CHAT, g.ID, g.X)))
				{
					s.Send(Msg(CARO_JOIN_ANSWER, CMD_CHAT, g.ID, g.O, false));
					m_games.Remove(g.ID);
				}
				return;
			}
			if (m.Type == CARO_LIST)
			{
				List<CaroGame> playing = new List<CaroGame>();
				foreach (CaroGame g in m_games.Values)
					if (g.Running)
						playing.Add(g);
				Message list = Msg(CARO_PLAYING_LIST, CMD_CHAT, playing.Count);
				foreach (CaroGame g in playing)
					Write(list, g.ID);
				foreach (CaroGame g in playing)
					Write(list, g.X);
				foreach (CaroGame g in playing)
					Write(list, g.O);
				foreach (CaroGame g in playing)
					Write(list, g.Viewers.Count);
				s.Send(list);
				return;
			}
			// Chat carries the sender's nick before the game id.
			string chatNick = m.Type == CARO_CHAT ? ReadStr(m) : null;
			CaroGame game;
			if (!m_games.TryGetValue(ReadStr(m), out game))
			{
				if (m.Type == CARO_VIEW)
					s.Send(Msg(CARO_VIEW_DENIED, CMD_CHAT));
				return;
			}
			switch (m.Type)
			{
				case CARO_ANSWER:
					{
						if (s.User != game.O || game.Running || game.Finished)
							break;
						bool agree = SerializerHelper.ReadBoolean(m.Data);
						SendTo(game.X, Msg(CARO_JOIN_ANSWER, CMD_CHAT, game.ID, game.O, agree));
						if (!agree)
						{
							m_games.Remove(game.ID);
							break;
						}
						game.Running = true;
						SendPlayers(game);
						GiveTurn(game, game.X);
						break;
					}
				case CARO_MOVE:
					{
						int x = SerializerHelper.ReadInt(m.Data);
						int y = SerializerHelper.ReadInt(m.Data);
						if (!game.Running || s.User != game.ToMove || x < 0 || y < 0 || x >= CARO_SIZE || y >= CARO_SIZE
							|| game.Board[y * CARO_SIZE + x] != 0)
							break;
						int mark = s.User == game.X ? 1 : 2;
						game.Board[y * CARO_SIZE + x] = (byte)mark;
						SendToGame(game, null, Msg(CARO_MOVED, CMD_CHAT, game.ID, s.User, x, y, mark));
						GiveTurn(game, game.Other(s.User));
						break;
					}
				case CARO_MOVE_AND_WIN:
					// Both clients report the winning line; the first report ends the game and
					// the winner is the player who moved last.
					if (game.Running && game.IsPlayer(s.User))
						FinishGame(game, game.Other(game.ToMove));
					break;
				case CARO_SKIP:
					if (game.Running && game.IsPlayer(s.User)
						&& DateTime.Now >= game.TurnStart.AddSeconds(CARO_TURN_SECONDS - 2))
						GiveTurn(game, game.Other(game.ToMove));
					break;
				case CARO_QUIT:
					QuitGame(game, s.User);
					break;
				case CARO_REQUEST_DRAW:
					if (game.Running && game.IsPlayer(s.User))
					{
						game.DrawAsker = s.User;
						SendTo(game.Other(s.User), Msg(CARO_DRAW_ASKED, CMD_CHAT, game.ID, s.User));
					}
					break;
				case CARO_ACCEPT_DRAW:
					// The asked client sends this (then a quit) when its user answers Yes; a No
					// sends nothing and the game goes on.
					if (game.Running && game.DrawAsker != null && s.User == game.Other(game.DrawAsker))
						DrawGame(game);
					break;
				case CARO_VIEW:
					if (!game.Running)
					{
						s.Send(Msg(CARO_VIEW_DENIED, CMD_CHAT));
						break;
					}
					if (!game.IsPlayer(s.User) && !game.Viewers.Contains(s.User))
						game.Viewers.Add(s.User);
					s.Send(Msg(CARO_VIEW_OK, CMD_CHAT, game.ID));
					s.Send(Msg(CARO_BOARD, CMD_CHAT, game.ID, game.Board));
					SendPlayers(game);
					break;
				case CARO_CHAT:
					if (game.IsPlayer(s.User) || game.Viewers.Contains(s.User))
						SendToGame(game, s.User, Msg(CARO_CHAT, CMD_CHAT, chatNick, game.ID, ReadStr(m)));
					break;
			}
		}

		/// <summary>Sends to the players and viewers of a game, but one.</summary>
		private void SendToGame(CaroGame game, string except, Message m)
		{
			List<string> all = new List<string>(game.Viewers);
			all.Insert(0, game.O);
			all.Insert(0, game.X);
			foreach (string user in all)
				if (user != except)
					SendTo(user, m);
		}

		private void SendPlayers(CaroGame game)
		{
			Message m = Msg(CARO_PLAYERS, CMD_CHAT, game.ID, 2 + game.Viewers.Count, game.X, game.O);
			foreach (string viewer in game.Viewers)
				Write(m, viewer);
			SendToGame(game, null, m);
		}

		private void GiveTurn(CaroGame game, string player)
		{
			game.ToMove = player;
			game.TurnStart = DateTime.Now;
			SendToGame(game, null, Msg(CARO_TURN, CMD_CHAT, game.ID, player, CARO_TURN_SECONDS));
		}

		private void FinishGame(CaroGame game, string winner)
		{
			game.Running = false;
			game.Finished = true;
			SendToGame(game, null, Msg(CARO_FINISH, CMD_CHAT, game.ID, winner));
		}

		/// <summary>
		/// Ends the game as a draw. The asked client shows the draw by itself; the asker and the
		/// viewers get (1104,1) [gameID, asked player], since the client's only draw path is its
		/// answer to a draw request (on Yes it shows the draw and closes the page).
		/// </summary>
		private void DrawGame(CaroGame game)
		{
			string asked = game.Other(game.DrawAsker);
			game.Running = false;
			game.Finished = true;
			SendToGame(game, asked, Msg(CARO_DRAW_ASKED, CMD_CHAT, game.ID, asked));
		}

		/// <summary>
		/// A player leaving a running game loses it; during a draw request the asked player's quit
		/// is the draw. A viewer leaving is taken off the list.
		/// </summary>
		private void QuitGame(CaroGame game, string user)
		{
			if (game.Viewers.Remove(user))
			{
				if (game.Running)
					SendPlayers(game);
			}
			else if (game.Running && game.DrawAsker != null && user == game.Other(game.DrawAsker))
				DrawGame(game);
			else if (game.Running && game.IsPlayer(user))
				FinishGame(game, game.Other(user));
		}

		/// <summary>A user who logs out or loses the connection quits every game.</summary>
		partial void OnLoggedOutCaro(Session s)
		{
			foreach (CaroGame game in new List<CaroGame>(m_games.Values))
				QuitGame(game, s.User);
		}
	}
}

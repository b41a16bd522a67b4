/*
 * Holds round and total scores for two players and moves the game between pause, day and night.
 * AssignPlayers must run first, because every other method works on the two stored players; it
 * also records start poses and locks movement under a pause Guid. Pause adds a new movement lock
 * and stops the phase timer. Day and Night can lift that lock, restart the timer and, when asked,
 * reset per-turn counters and teleport the players. RoundEnd and Start tally or clear points and
 * remove pickable items and traps from the map.
 */
using LastMinuteGame.Core;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LastMinuteGame.Game
{
    public class StateOfGame
    {
		#region Fields

		/// <summary>
		/// Referencja do klasy gry - zawiera wszystkie istotne jej dane
		/// </summary>
		LastMinuteGame game;
		/// <summary>
		/// Gracz pierwszy - do metod
		/// </summary>
		Player pl1;
		/// <summary>
		/// Gracz drugi - do metod
		/// </summary>
		Player pl2;
		/// <summary>
		/// Zegar bieżącej fazy gry
		/// </summary>
		Cooldown timer;
		/// <summary>
		/// Pozycja startowa gracza w fazie dnia pierwszego
		/// </summary>
		Vector3 startPosPl1;
		/// <summary>
		/// Kąt startowy gracza w fazie dnia pierwszego
		/// </summary>
		Quaternion startRotPl1;
		/// <summary>
		/// Pozycja startowa gracza w fazie dnia drugiego
		/// </summary>
		Vector3 startPosPl2;
		/// <summary>
		/// Kąt startowy gracza w fazie dnia drugiego
		/// </summary>
		Quaternion startRotPl2;
		/// <summary>
		/// Oba pola publiczne zawierają podstawowe informacje o punktach pojedynczych rund
		/// </summary>
		public int PointsStolenThisRoundPl1, PointsStolenThisRoundPl2;
		/// <summary>
		/// Oba pola publiczne zawierają podstawowe informacje o punktach pojedynczych rund
		/// </summary>
		public int SavedThisRoundPl1, SavedThisRoundPl2;
		/// <summary>
		/// Oba pola publiczne zawierają sumaryczne informacje o punktach
		/// </summary>
		public int TotalStealedPl1, TotalStealedPl2;
		/// <summary>
		/// Oba pola publiczne zawierają sumaryczne informacje o punktach
		/// </summary>
		public int TotalSavedPl1, TotalSavedPl2;
		/// <summary>
		/// Oba pola publiczne zawierają sumaryczne informacje o punktach
		/// </summary>
		public int TotalTrapsDefusedPl1, TotalTrapsDefusedPl2;
		/// <summary>
		/// Oba pola przechowują punkty graczy z końca poprzedniej rundy - nie służą do komunikacji z UI.
		/// </summary>
		int previousRoundPl1, previousRoundPl2;
		/// <summary>
		/// Oba pola publiczne zawierają podstawowe informacje o punktach pojedynczych rund
		/// </summary>
		public int TrapsDefusedThisTurnPl1, TrapsDefusedThisTurnPl2;
		/// <summary>
		/// Identyfikator blokady ruchu graczy podczas pauzy
		/// </summary>
		public Guid? PauseGuid { get; private set; }
		/// <summary>
		/// Lista pułapek
		/// </summary>
		public List<Trap> Traps = new List<Trap>();
		/// <summary>
		/// Lista jedzenia znajdującego się na stołach - na koniec rundy sumowana jako uratowana
		/// </summary>
		public List<Food> FoodOnTablesPl1 = new List<Food>(), FoodOnTablesPl2 = new List<Food>();

		#endregion

		#region Constructor

		/// <summary>
		/// Inicjalizuje pola klasy - używane w logice w celu szybszego dostępu w kodzie.
		/// </summary>
		/// <param name="_game">Referencja do klasy gry</param>
		public StateOfGame(LastMinuteGame _game)
        {
			game = _game;
		}

		#endregion

		#region Initialization Methods

		/// <summary>
		/// Przypisuje graczy dla wszystkich metod tej klasy
		/// </summary>
		/// <param name="player1">Gracz pierwszy</param>
		/// <param name="player2">Gracz drugi</param>
		public void AssignPlayers(Player player1, Player player2)
        {
            // The two start positions are fixed world points, while the rotations are copied from
            // whatever facing the players have at this call.
            pl1 = player1;
            pl2 = player2;

            startPosPl1 = new Vector3(80, 0, 0);
            startRotPl1 = pl1.Transform.Rotation;

			startPosPl2 = new Vector3(150, 0, 0);
			startRotPl2 = pl2.Transform.Rotation;

			// Players start locked. This Guid is later removed by Day or Night with unpause, or
			// dropped when a teleport clears all locks.
			PauseGuid = Guid.NewGuid();             //ustawia gracza w pauzie
			pl1.MovementLockedModifiers.Add((Guid)PauseGuid, true);
            pl2.MovementLockedModifiers.Add((Guid)PauseGuid, true);
        }

        public void AssignTimer(Cooldown assigned_timer)
        {
            timer = assigned_timer;
        }

		#endregion

		#region State Methods

        /// <summary>
        /// Reset na obu graczy dla fazy nocnej lub gry - w zależności od parametru
        /// </summary>
        /// <param name="nightTimeReset">Czy metoda została wywołana z poziomu zmiany fazy nocy</param>
		public void NullifyBehaviors(bool nightTimeReset = false)
        {
            pl1.ClearBehaviours(PauseGuid);
            pl2.ClearBehaviours(PauseGuid);

            // Items still carried go to the nearest tables before the phase change.
            pl1.DropToClosestTables();
            pl2.DropToClosestTables();

			// At night each of the four trap slots is set to 2, replacing the count that was left
			// instead of adding to it.
			if (nightTimeReset)	//w nocy - dodaj pułapki graczom
			{
				pl1.TrapsNumber[0] = 2;
				pl1.TrapsNumber[1] = 2;
				pl1.TrapsNumber[2] = 2;
				pl1.TrapsNumber[3] = 2;

				pl2.TrapsNumber[0] = 2;
				pl2.TrapsNumber[1] = 2;
				pl2.TrapsNumber[2] = 2;
				pl2.TrapsNumber[3] = 2;
			}
        }

		/// <summary>
		/// Reset pozostałych wartości ustawia je na podstawowe. Używać przed startem.
		/// </summary>
        public void Start()
        {
            // ToList takes a snapshot first, so destroying entities does not change the sequence
            // being enumerated.
            foreach (Entity i in game.Map.Tiles.Values.Select(t => t.Dynamic).Where(d => d is PickableItem || d is Trap).ToList())
            {
                i.Destroy();
            }

			// Only points and totals are reset here. The per-round fields keep their values until
			// RoundEnd writes them.
			pl1.Points = pl2.Points = 0;

			TotalSavedPl1 = TotalSavedPl2 = 0;
			TotalStealedPl1 = TotalStealedPl2 = 0;
			previousRoundPl1 = previousRoundPl2 = 0;
			TotalTrapsDefusedPl1 = TotalTrapsDefusedPl2 = 0;
        }

		/// <summary>
		/// Ustawia parametry odpowiadające za Pauzę
		/// </summary>
		public void Pause()
		{
			// A new Guid is made on each call, and the lock can only be lifted through the value
			// now held in PauseGuid.
			PauseGuid = Guid.NewGuid();             //ustawia graczy w pauzie
			pl1.MovementLockedModifiers.Add((Guid)PauseGuid, true);
			pl2.MovementLockedModifiers.Add((Guid)PauseGuid, true);

			// Pause accepts a missing timer, but Day and Night with unpause read timer without this
			// check, so a timer must be assigned before unpausing.
			if(timer != null)
				timer.StopTimer();
		}

		/// <summary>
		/// Zmienia parametry gry na potrzebne w fazie dnia
		/// </summary>
		/// <param name="teleportDay">Czy teleportować graczy w pozycje domyślne</param>
		/// <param name="unpause">Czy anulować pauzę</param>
		public void Day(bool teleportDay, bool unpause = false)
		{
			if (unpause)
			{
				// A timer at zero stays stopped, so unpausing after the phase has run out does not
				// restart it.
				if (timer.TimerValue > 0)
					timer.StartTimer();

				if (PauseGuid != null)     //zdejmuje gracza z pauzy
				{
					pl1.MovementLockedModifiers.Remove((Guid)PauseGuid);
					pl2.MovementLockedModifiers.Remove((Guid)PauseGuid);
					PauseGuid = null;
				}
			}

			// Start-of-day reset: per-turn counters and their UI icons go to zero before the
			// players are moved back.
			if (teleportDay)
			{
				FoodOnTablesPl1.Clear();
				FoodOnTablesPl2.Clear();
				pl1.PointsCollectedThisTurn = 0;
				game.UiManager.PlayerInterfaces[0].PointsCollectedThisTurnIcon.Quantity = 0;
				pl2.PointsCollectedThisTurn = 0;
				game.UiManager.PlayerInterfaces[1].PointsCollectedThisTurnIcon.Quantity = 0;
				pl1.FoodCookedThisTurn = 0;
				pl2.FoodCookedThisTurn = 0;
				pl1.FoodStolenThisTurn = 0;
				pl2.FoodStolenThisTurn = 0;
				pl1.TrapsPlaced = 0;
				pl2.TrapsPlaced = 0;
				pl1.TrapsDefused = 0;
				pl2.TrapsDefused = 0;

				// This clears every lock, not only the pause one. PauseGuid is set to null so a
				// later unpause has nothing left to remove.
				pl1.MovementLockedModifiers.Clear();
				pl2.MovementLockedModifiers.Clear();
				PauseGuid = null;

				// Move takes an offset, so start minus current position lands the player exactly
				// on the start point. Example: a player at (95,0,0) moves by (-15,0,0) to
				// (80,0,0).
				pl1.Move(startPosPl1 - pl1.Transform.Position);
				pl1.Transform.Rotation = startRotPl1;

				pl2.Move(startPosPl2 - pl2.Transform.Position);
				pl2.Transform.Rotation = startRotPl2;
			}
		}

		/// <summary>
		/// Zmienia parametry gry na potrzebne w fazie nocy
		/// </summary>
		/// <param name="teleportNight">Czy teleportować graczy w pozycję fazy nocnej</param>
		/// <param name="unpause">Czy anulować pauzę</param>
		public void Night(bool teleportNight, bool unpause = false)
		{
			if (unpause)
			{
				if (timer.TimerValue > 0)
					timer.StartTimer();

				if (PauseGuid != null)     //zdejmuje gracza z pauzy
				{
					pl1.MovementLockedModifiers.Remove((Guid)PauseGuid);
					pl2.MovementLockedModifiers.Remove((Guid)PauseGuid);
					PauseGuid = null;
				}
			}

			// The night teleport swaps halves: player one goes to player two's start point and
			// player two to player one's. Each keeps its own start rotation, and both return to
			// Idle.
			if (teleportNight)
			{
				pl1.MovementLockedModifiers.Clear();
				pl2.MovementLockedModifiers.Clear();
				PauseGuid = null;

				pl1.Move(startPosPl2 - pl1.Transform.Position);
				pl1.Transform.Rotation = startRotPl1;
				pl1.CurrentState = Player.State.Idle;

				pl2.Move(startPosPl1 - pl2.Transform.Position);
				pl2.Transform.Rotation = startRotPl2;
				pl2.CurrentState = Player.State.Idle;
			}
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Podsumowuje rundę: liczy punkty rundy, usuwa przedmioty i pułapki z mapy oraz aktualizuje sumy.
		/// </summary>
		public void RoundEnd()
		{
			TrapsDefusedThisTurnPl1 = pl1.TrapsDefused;
			TrapsDefusedThisTurnPl2 = pl2.TrapsDefused;
			PointsStolenThisRoundPl1 = pl1.FoodStolenThisTurn;
			PointsStolenThisRoundPl2 = pl2.FoodStolenThisTurn;

			SavedThisRoundPl1 = 0;
			SavedThisRoundPl2 = 0;

			// Saved points are the sum of Value over the food recorded on each player's tables
			// this round.
			foreach (var item in FoodOnTablesPl1)
			{
				SavedThisRoundPl1 += item.Value;
			}

			foreach (var item in FoodOnTablesPl2)
			{
				SavedThisRoundPl2 += item.Value;
			}

			// Items and traps left at the end of the round are removed, using the same snapshot as
			// Start.
			foreach (Entity i in game.Map.Tiles.Values.Select(t => t.Dynamic).Where(d => d is PickableItem || d is Trap).ToList())
			{
				i.Destroy();
			}

			// Points collected this turn are added to the running score, which is then floored at
			// zero. Example: 10 points plus -15 collected gives 0, not -5.
			pl1.Points += pl1.PointsCollectedThisTurn;
			pl2.Points += pl2.PointsCollectedThisTurn;

			if (pl1.Points < 0) pl1.Points = 0;
			if (pl2.Points < 0) pl2.Points = 0;

			// The floored score becomes the baseline for the next round.
			previousRoundPl1 = pl1.Points;
			previousRoundPl2 = pl2.Points;

			// Totals only grow by this round's values.
			TotalSavedPl1 += SavedThisRoundPl1;
			TotalSavedPl2 += SavedThisRoundPl2;
			TotalStealedPl1 += PointsStolenThisRoundPl1;
			TotalStealedPl2 += PointsStolenThisRoundPl2;
			TotalTrapsDefusedPl1 += TrapsDefusedThisTurnPl1;
			TotalTrapsDefusedPl2 += TrapsDefusedThisTurnPl2;
		}

		#endregion
	}
}

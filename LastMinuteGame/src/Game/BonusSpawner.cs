/*
 * Keeps a set number of timed bonus pickups on the map, either anywhere or only on one player's
 * half. A Cooldown drives it. Update advances the countdown and restarts it once it can be used,
 * and each CooldownElapsed event runs SpawnBonus. SpawnBonus removes the bonuses still standing
 * and places a fresh set through the inherited PlaceObjects loop. Each bonus gets its own clone of
 * one behaviour drawn at random from Behaviours, and draws that would do nothing in the current
 * phase are redrawn.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Game.Behaviour;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LastMinuteGame.Game
{
	public class BonusSpawner : Spawner
	{
		#region Fields

		/// <summary>
		/// Backing field for Active. While it is false, Update leaves the cooldown alone, so no
		/// more respawns happen.
		/// </summary>
		private bool active;

		/// <summary>
		/// Generator liczb losowych
		/// </summary>
		private Random rnd;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Ilość bonusów
		/// </summary>
		public int NumberOfBonuses { get; set; }

		/// <summary>
		/// Czas odnowienia
		/// </summary>
		public Cooldown Cooldown { get; set; }

        /// <summary>
        /// Kafelki z aktualnie rozstawionymi bonusami
        /// </summary>
        public List<Tile> Bonuses { get; protected set; }
        
		/// <summary>
		/// Zachowania
		/// </summary>
		public List<AbstractBehaviour> Behaviours { get; protected set; }

        /// <summary>
        /// Do którego z graczy bonusy są przypisane
        /// </summary>
        public PlayerIndex? Player { get; set; }

        /// <summary>
        /// Czy cooldown spawnera stoi
        /// </summary>
        public bool Active
        {
            get { return active; }

            set
            {
                if (active != value)
                {
                    active = value;
                }
            }
        }

		#endregion


        /// <summary>
        /// numberOfBonuses is also passed to the base, where it sets NumberOfObjects. A null
        /// cooldown becomes a 10 second one, and a null behaviour list becomes the four default
        /// bonuses. For supplied behaviours, a behavioursDuration above zero overrides their
        /// timers. For the defaults, a negative value (the default -1) becomes 5 seconds, while 0
        /// is kept as it is. The first set of bonuses is placed before the constructor returns.
        /// </summary>
        public BonusSpawner(LastMinuteGame game, Model model, PlayerIndex? playerIndex = null,
            int numberOfBonuses = 1, Cooldown cooldown = null, List<AbstractBehaviour> behaviours = null, float behavioursDuration = -1) : base(game, model, numberOfBonuses)
        {
            Player = playerIndex;
			rnd = new Random();
			NumberOfBonuses = numberOfBonuses;

            if (cooldown == null)
            {
                Cooldown = new Cooldown(10, true);   //ustawia na 10 sec sprawdzanie czy wykona się następny spawn
            }

            else
            {
				Cooldown = cooldown;
            }

            // Every elapse of the countdown replaces the whole set of bonuses.
            Cooldown.CooldownElapsed += SpawnBonus;

			Active = true;

			Bonuses = new List<Tile>();

			//Lista behawiorów
            if (behaviours != null)	//jeśli zachowania zostały przekazane, to ustaw im podany czas trwania
            {
				// The supplied list is kept by reference, so the SetTime calls below change the
				// caller's behaviour objects as well.
				Behaviours = behaviours;

                if (behavioursDuration > 0)
                {
                    foreach (var behaviour in Behaviours)
                    {
                        behaviour.BehaviourCooldown.SetTime(behavioursDuration);
                    }
                }
            }

			else    //w przeciwnym wypadku zainicjalizuj je tutaj
			{
                Behaviours = new List<AbstractBehaviour>();
				
                if (behavioursDuration < 0)  //jeśli czas trwania nie został podany, ustaw domyślny
                {
                    behavioursDuration = 5;
                }

				// Capacity modifier 3 and speed factor 1.5. AddAdditionalTrap sets its own fixed
				// duration and ignores behavioursDuration.
				Behaviours.Add(new MaxCapacityBehaviour(game, behavioursDuration, 3));
				Behaviours.Add(new MaxSpeedBehaviour(game, behavioursDuration, 1.5f, false));
				Behaviours.Add(new NoTrapTriggerBehaviour(game, behavioursDuration));
				Behaviours.Add(new AddAdditionalTrap(game));
			}

            // Null sender and args are fine here because SpawnBonus reads neither of them.
            SpawnBonus(null, null);
		}

        /// <summary>
        /// Clears the old bonuses from their tiles before placing new ones, so at most
        /// NumberOfBonuses stand at once. NumberOfObjects is copied from NumberOfBonuses on each
        /// call, so a change to NumberOfBonuses takes effect at the next spawn.
        /// </summary>
        private void SpawnBonus(object sender, CooldownEventArgs e)
        {
            foreach (var bonus in Bonuses)
            {
                bonus.DestroyDynamic();
			}

			Bonuses.Clear();

            NumberOfObjects = NumberOfBonuses;

            Bonuses = PlaceObjects(this.Player);
        }

        protected override Tile PlaceObject(PlayerIndex? index = null)
		{
			Tile tile;

			// Draws again until the tile has no static object on it. When index has a value, every
			// draw stays on that player's half.
			do
			{
                tile = index.HasValue ? RandomSpawnableTile(index.Value) : RandomSpawnableTile();
			} while (!(tile.Static is null));

			// Cloning gives each bonus its own behaviour instance with a fresh ID and timer, so
			// two bonuses of the same kind never share state.
			AbstractBehaviour behaviour = (AbstractBehaviour)Behaviours[rnd.Next(Behaviours.Count)].Clone();

            // During the day, trap immunity only matters when TrapsAreActiveImmediatly is set.
            // Otherwise NoTrapTrigger is redrawn until another type comes up. Matching uses
            // ToString, which returns the type name.
            while (behaviour.ToString().Contains("NoTrapTrigger") && game.GameLogic.State == GameState.PlayingDay)
            {
                if (!game.GameLogic.TrapsAreActiveImmediatly)  //jeżeli pułapki nie są aktywne od razu, odporność na pułapki w dzień nic nie daje - wylosuj inne zachowanie
                {
                    behaviour = (AbstractBehaviour)Behaviours[rnd.Next(Behaviours.Count)].Clone();
                }

                else
                {
                    break;
                }
            }

            // At night an extra trap is always redrawn. Behaviours must therefore hold at least
            // one other type for these loops to finish.
            while (behaviour.ToString().Contains("AddAdditionalTrap") && game.GameLogic.State == GameState.PlayingNight)
            {
                behaviour = (AbstractBehaviour)Behaviours[rnd.Next(Behaviours.Count)].Clone();
            }

			tile.SpawnDynamic(new Bonus(behaviour, ObjectToPlace, new Transform(tile.DynamicOrigin), game));
            // This increment is required, because PlaceObjects keeps calling until
            // NumberOfPlacedObjects reaches NumberOfObjects.
            NumberOfPlacedObjects++;

            return tile;
		}

        /// <summary>
        /// Aktualizuje odliczanie czasu do kolejnego spawnu
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (Active)
            {
                // The second argument is true outside active play (Paused, PreGameScreen,
                // Menu, GameOver), in the same way AbstractBehaviour passes true while paused.
                Cooldown.Update(gameTime, game.GameLogic.State == GameState.Paused ||
                    game.GameLogic.State == GameState.PreGameScreen || game.GameLogic.State == GameState.Menu ||
                    game.GameLogic.State == GameState.GameOver);

                // Restarts the timer as soon as it becomes usable, so spawning repeats every
                // period instead of happening once.
                if (Cooldown.CanUse) //jeśli już upłynął czas to zacznij liczyc od nowa
                {
                    Cooldown.StartTimer();
                }
            }
        }
	}
}

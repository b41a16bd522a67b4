/*
 * Base for timed effects on a player. Each instance owns a Cooldown, a Guid for registering
 * modifiers, and a duration. StartEffect files the behaviour in the player's dictionary under its
 * type name and starts the timer with the player as data. When the timer elapses, CooldownEnds
 * calls EndEffect, which unregisters and destroys the behaviour. Subclasses add their modifier
 * before calling base.StartEffect and remove it before calling base.EndEffect.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace LastMinuteGame.Game.Behaviour
{
    public abstract class AbstractBehaviour : Entity, ICloneable
	{
        #region Properties

        public abstract object Clone();

        /// <summary>
        /// Identyfikator zachowania, służy do rejestrowania jego modyfikatorów u gracza
        /// </summary>
        protected Guid ID;

        /// <summary>
        /// Czy jest zachowaniem pułapki, czy playera
        /// </summary>
        public bool IsTrap;

		/// <summary>
		/// Czas trwania efektu
		/// </summary>
		public float Duration;

		/// <summary>
		/// Odliczanie czasu trwania efektu
		/// </summary>
		public Cooldown BehaviourCooldown { get; set; }

        #endregion

		#region Constructor

		/// <summary>
		/// Inicjalizuje cooldown, dodaje zachowanie do listy zachowań i ustawia jego ID
		/// </summary>
		/// <param name="game">Referencja do klasy gry</param>
		/// <param name="duration">Czas trwania efektu</param>
		/// <param name="isTrap">Czy zachowaniem pułapki, czy gracza</param>
		public AbstractBehaviour(LastMinuteGame game, float duration, bool isTrap = false) : base(game)
        {
            IsTrap = isTrap;
            Duration = duration;

			BehaviourCooldown = new Cooldown(duration, true);

			// Every instance adds itself to game.Behaviours when constructed, including every
			// clone.
			game.Behaviours.Add(this);
			ID = Guid.NewGuid();

			BehaviourCooldown.CooldownElapsed += CooldownEnds;
		}

		#endregion

        /// <summary>
        /// Metoda eventu Cooldown - kończy się efekt i znika
        /// </summary>
		protected void CooldownEnds(object sender, CooldownEventArgs args)
		{
			// Data is only a Player after StartEffect has run, so a timer that elapses without it
			// ends nothing.
			if (args.Data is Player player)
			{
				EndEffect(player);
			}
		}

		public override string ToString()
        {
            // The type name is also the key in player.Behaviours and the text BonusSpawner matches
            // against.
            return GetType().Name;
        }

		public override void Update(GameTime gameTime)
		{
            // The flag is true only while Paused.
            BehaviourCooldown.Update(gameTime, LastMinuteGame.GameLogic.State == GameState.Paused);
		}

        /// <summary>
        /// Starts the effect on the player: files the behaviour in his dictionary unless he is immune, and starts the countdown either way
        /// </summary>
        /// <param name="player"></param>
		public virtual void StartEffect(Player player)
        {
            if (!player.ImmuneToTraps)
            {
                // The indexer overwrites any entry of the same type, so a player holds at most one
                // behaviour per type.
                player.Behaviours[GetType().Name] = this;
            }
            // The timer runs for an immune player too, so that EndEffect undoes whatever the
            // subclass applied.
			BehaviourCooldown.Data = player;
			BehaviourCooldown.StartTimer();
		}

		/// <summary>
		/// Kończy efekt na graczu i niszczy siebie
		/// </summary>
		public virtual void EndEffect(Player player)
        {
            // Only this instance's own entry is removed, not a newer one of the same type.
            if (player.Behaviours.TryGetValue(GetType().Name, out var current) && current == this)
                player.Behaviours.Remove(GetType().Name);

			Destroy();
		}
	}
}

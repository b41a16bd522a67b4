/*
 * A trap on a tile. When a player walks into its trigger while it applies (at night, or at any
 * time when ActiveFromStart is set), the player gets the trap's behaviour, or has a running
 * behaviour of the same type lengthened, and the trap destroys itself. At night a player can Use
 * the trap instead to start a ButtonsMinigame. The kit's LogicInjection runs each frame to show
 * progress and ends the game when the score reaches DifficultyFactor, and GameEnded then awards
 * points and destroys the trap. A special collider on the defuser's tile tracks whether they walk
 * away, which abandons the minigame without reward.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Game.Behaviour;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace LastMinuteGame.Game
{
	public class Trap : Entity, IUsable
	{
        #region Fields

        /// <summary>
        /// Minigra rozbrajania
        /// </summary>
		private ButtonsMinigame defuseKit;

        #endregion

        #region Properties

        /// <summary>
        /// Czy pułapka działa również poza fazą nocy
        /// </summary>
        public bool ActiveFromStart { get; set; }

        /// <summary>
        /// Specjalna, duża trigger box
        /// </summary>
        public ColliderBox SpecialCollider { get; set; }

        /// <summary>
        /// Zachowanie pułapki
        /// </summary>
        public AbstractBehaviour Behaviour { get; set; }

        /// <summary>
        /// Trudność pułapki - wpływa na liczbę punktów potrzebnych do rozbrojenia
        /// </summary>
        public int DifficultyFactor { get; set; }

        /// <summary>
        /// Czy można 'zepsuć' rozmontowywanie pułapki
        /// </summary>
        public bool PlayerCanFuckThisUp { get; set; }

        /// <summary>
        /// Instancja klasy do rozbrajania
        /// </summary>
        public ButtonsMinigame DefuseKit
        {
            get { return defuseKit; }

            set
            {
                // Reassigning moves the GameEnded subscription from the old kit to the new one, so
                // only the current kit can reward a disarm. Setting null just detaches.
                if (defuseKit != value)
                {
                    if(defuseKit != null)
                        defuseKit.GameEnded -= OnDisarmEnded;

                    defuseKit = value;

                    if (defuseKit != null)
                    {
                        defuseKit.GameEnded += OnDisarmEnded;
                        defuseKit.LogicInjection = DisarmLogicInjection;
                    }
                }
            }
        }

        /// <summary>
        /// Obiekty znajdujące się w specjalnym triggerze rozbrajania
        /// </summary>
        public List<Entity> SpecialTriggerCallers { get; private set; } = new List<Entity>();

        #endregion

        public Trap(LastMinuteGame game, Transform transform, Model model, AbstractBehaviour behaviour, Model triggerModel, int difficultyFactor,
            bool activeFromTheStart, bool canThePlayerFuckThisUp = true) : base(game, transform, model)
        {
            // The regular trigger comes from triggerModel. The special trigger used for defusing
            // is only built in Use.
            CreateTriggerFromModel(triggerModel, "trigger");
            ActiveFromStart = activeFromTheStart;
            Behaviour = behaviour;
            DifficultyFactor = difficultyFactor;
            PlayerCanFuckThisUp = canThePlayerFuckThisUp;

            SelectedColor = Color.Red;
        }

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

            // Reverse<Entity>() is the LINQ version, which buffers a copy, so OnSpecialExit can
            // remove entries during the loop. The explicit type argument keeps List.Reverse, which
            // reverses in place, from being chosen.
            foreach (var obj in SpecialTriggerCallers.Reverse<Entity>())
            {
                if(!PhysicsModule.CheckSpecialTrigger(this, obj))
                    OnSpecialExit(obj);
            }
		}

        public override void OnTriggerEnter(Entity caller)
        {
            base.OnTriggerEnter(caller);

            // Inactive traps ignore entries, and only players are affected.
            if (IsActive)
            {
                if (caller is Player player)
                {
                    TriggerTrapEffect(player);
                }
            }
        }

        /// <summary>
        /// Wywołuje efekt pułapki na graczu - przedłuża istniejące zachowanie lub uruchamia nowe
        /// </summary>
        public virtual void TriggerTrapEffect(Player player)
        {
            // Immune players, and players entering in daytime a trap without ActiveFromStart, pass
            // through and leave the trap in place.
            if (!player.ImmuneToTraps && 
                (LastMinuteGame.GameLogic.State == GameState.PlayingNight || ActiveFromStart))
            {
                XACTSoundControler.SoundBank.GetCue("Trap_trigger1").Play();

                // Player behaviours are keyed by type name, so a second trap of the same kind
                // extends the running timer instead of stacking. Example: CooldownTime 5 and
                // Duration 5 give SetTime(10).
                if (player.Behaviours.ContainsKey(this.Behaviour.GetType().Name))
                {
                    player.Behaviours[Behaviour.GetType().Name].BehaviourCooldown?.SetTime(
                        player.Behaviours[Behaviour.GetType().Name].BehaviourCooldown.CooldownTime + Behaviour.Duration);
                }
                else
                {
                    Behaviour?.StartEffect(player);
                }
                
                // Destroy also abandons any defuse minigame in progress.
                Destroy();
            }
        }

        public void OnSpecialExit(Entity caller)
        {
            SpecialTriggerCallers.Remove(caller);

            if (IsActive)
            {
                if (caller is Player player)
                {
                    // Leaving the special trigger mid-defuse drops the minigame without awarding
                    // points and takes the player out of Defusing.
                    AbandonDefuseKit();
                    player.CurrentState = Player.State.Idle;
                }
            }

            // The special collider is dropped on every exit, so a new Use has to build it again.
            SpecialCollider = null;
        }

        /// <summary>
        /// Kończy minigrę rozbrajania i porzuca ją.
        /// </summary>
        protected void AbandonDefuseKit()
        {
            if (DefuseKit != null)
            {
                // Unsubscribing before EndMinigame keeps the ending from reaching OnDisarmEnded,
                // which would award points and destroy the trap.
                DefuseKit.GameEnded -= OnDisarmEnded;
                DefuseKit.EndMinigame();
                DefuseKit = null;
            }
        }

        /// <summary>
        /// Funkcja wywoływana na zakończenie minigry rozbrajania - powoduje dodanie punktów graczowi, przypisaniu mu stanu idle
        /// oraz zniszczenie pułapki.
        /// </summary>
        protected void OnDisarmEnded(object sender, Player p)
        {
            p.TrapsDefused++;

            DefuseKit.Player.Points += CalculatePointsForDisarm();
            p.CurrentState = Player.State.Idle;
            Destroy();
        }

        /// <summary>
        /// Logika wywoływana co klatkę w trakcie rozbrajania - jeżeli wynik spadnie poniżej zera, a pułapkę można zepsuć,
        /// wywołuje jej efekt; po osiągnięciu trudności kończy minigrę.
        /// </summary>
        protected virtual void DisarmLogicInjection()
        {
            // Runs only while the minigame is Running, and holds the player in Defusing every
            // frame.
            if (DefuseKit?.State == MGState.Running)
            {
                DefuseKit.Player.CurrentState = Player.State.Defusing;

                // A negative score is clamped to 0. If failing is allowed, the trap goes off on
                // the defuser; when the effect fires, the trap is destroyed and DefuseKit becomes
                // null, which the check below allows for.
                if (DefuseKit.Score < 0)
                {
                    DefuseKit.Score = 0;

                    if (PlayerCanFuckThisUp)
                    {
                        DefuseKit.Player.CurrentState = Player.State.Idle;
                        TriggerTrapEffect(DefuseKit.Player);
                    }
                }

                if (DefuseKit != null)
                {
                    // Progress is Score as a whole-number percentage of DifficultyFactor. Example:
                    // Score 15 with DifficultyFactor 60 shows 25%.
                    DefuseKit.InformationGeneral = $"Disarmed: {(int)(DefuseKit.Score * 100f / DifficultyFactor)}%";

                    // Reaching the difficulty ends the minigame. GameEnded is wired to
                    // OnDisarmEnded by the DefuseKit setter.
                    if (DefuseKit.Score >= DifficultyFactor)
                        DefuseKit.EndMinigame();
                }
            }
        }

        /// <summary>
        /// Niszczy pułapkę i porzuca rozbrajanie.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            AbandonDefuseKit();
        }

        /// <summary>
        /// Policz punkty dodawane graczowi po rozbrojeniu pułapki.
        /// </summary>
        /// <returns></returns>
        protected int CalculatePointsForDisarm()
        {
            // Integer division rounds down: DifficultyFactor 25 gives 2 points, and anything below
            // 10 gives none.
            return DifficultyFactor / 10;
        }

		/// <summary>
		/// Funkcja uruchomiona na starcie rozbrajania dostarczana przez interfejs IUsable
		/// </summary>
		/// <param name="p">Gracz rozbrajający</param>
		public void Use(Player p)
        {
            // Works only at night, not while this player is already defusing, and not while anyone
            // is defusing this trap.
            if (p.CurrentState != Player.State.Defusing && DefuseKit == null && LastMinuteGame.GameLogic.State == GameState.PlayingNight)
            {
                DefuseKit = new ButtonsMinigame(LastMinuteGame, p, null, string.Empty, string.Empty, null, null, DifficultyFactor, 5000, 300,
                    false);
                DefuseKit.Start();

                // The special collider sits on the defuser's tile, snapped through
                // ToTile().ToWorld(), and Update checks each frame whether the player is still
                // inside it.
                SpecialCollider = new ColliderBox(LastMinuteGame.TriggerModel,
                                    new Transform(p.Transform.Position.ToTile().ToWorld()), "trigger", LastMinuteGame);

                OnSpecial(p);
            }
        }

        /// <summary>
        /// Dodaje obiekt do listy obiektów w specjalnym triggerze, jeżeli jeszcze go tam nie ma.
        /// </summary>
        internal void OnSpecial(Entity caller)
        {
            // Null callers and repeats are ignored, so a caller appears in the list at most once.
            if (caller != null && !SpecialTriggerCallers.Contains(caller))
            {
                OnSpecialEnter(caller);
            }
        }

        private void OnSpecialEnter(Entity caller)
        {
            SpecialTriggerCallers.Add(caller);
        }
    }
}

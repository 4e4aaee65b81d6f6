/*
 * The example's scene, played through its input lines, with what the tests read of it.
 */
using System;
using System.IO;
using Example;
using Regret.Core.Data;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests {
    public abstract class Scene : IDisposable {
        protected readonly Game game = Game.Build ();
        protected readonly StringWriter log = new StringWriter ();
        readonly TextWriter error = Console.Error;

        protected Scene () => Console.SetError (log);

        public void Dispose () => Console.SetError (error);

        protected void Play (params string[] lines) {
            foreach (var line in lines) {
                game.Run (line);
            }
        }

        protected static CharacterData Data (string name) => GameObject.Find (name).GetComponent<CharacterData> ();

        protected static float Stat (string name, string column = "Health") => (float) Data (name).persistentData.Rows[0][column];

        protected static float Heading (string name) => GameObject.Find (name).transform.rotation.eulerAngles.y;

        /// <summary>Picks up the sword and the charm lying ahead, equips the sword and turns to the enemy.</summary>
        protected void Arm () => Play ("Look 0 -40", "Pick 1", "Pick 0", "Look 0 -15", "Pick 1", "Pick 0", "Inventory 1",
            "Select Sword", "Click Equip", "Inventory 1", "Look 90 55", "Wait 20");

        /// <summary>Talks to the merchant and waits until its reply clip shows.</summary>
        protected void Talk () => Play ("Look -90 0", "Wait 20", "Pick 1", "Pick 0", "Wait 110");
    }
}

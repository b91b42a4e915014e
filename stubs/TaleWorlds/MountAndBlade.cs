// Stand-in for the game's TaleWorlds.MountAndBlade: the module base class and the main menu.
using System;
using System.Collections.Generic;
using TaleWorlds.Localization;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        /// <summary>Called by the game once, when it loads the module.</summary>
        protected virtual void OnSubModuleLoad() { }
    }

    public class Module
    {
        public static Module CurrentModule { get; } = new Module();

        /// <summary>The main-menu entries that modules added.</summary>
        public List<InitialStateOption> InitialStateOptions { get; } = new List<InitialStateOption>();

        public void AddInitialStateOption(InitialStateOption option) => InitialStateOptions.Add(option);
    }

    public class InitialStateOption
    {
        private readonly Action _action;

        public InitialStateOption(string id, TextObject name, int orderIndex, Action action, bool isDisabled)
        {
            Id = id;
            Name = name;
            OrderIndex = orderIndex;
            _action = action;
            IsDisabled = isDisabled;
        }

        public string Id { get; }
        public TextObject Name { get; }
        public int OrderIndex { get; }
        public bool IsDisabled { get; }

        /// <summary>What selecting the entry does.</summary>
        public void DoAction() => _action();
    }
}

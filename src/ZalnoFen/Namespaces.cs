// Namespaces of the framework that files import but take nothing from.
namespace ZalnoFen.StateMachine.Autobattle { }
namespace ZalnoFen.StateMachine.LogRoll { }
namespace ZalnoFen.StateMachine.Title { }
namespace ZalnoFen.Localization { }
namespace ZalnoFen.CharacterCreation { }

// The files name the managers as `AppManagers.X` while importing Dorvorio.Core.Managers, which
// does not bring its nested namespace into scope; this alias joins the two.
global using AppManagers = Dorvorio.Core.Managers.AppManagers;

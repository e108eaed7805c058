// The files name the managers as `AppManagers.X`; six files declared this alias themselves and
// the rest use it without it, so it is declared once for the whole program.
global using AppManagers = Dorvorio.Core.Managers.AppManagers;

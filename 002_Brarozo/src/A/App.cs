// Code in namespace A names the shell's globals as App.Global.X (Brarozo.Shell.App.Global).
global using App = Brarozo.Shell.App;

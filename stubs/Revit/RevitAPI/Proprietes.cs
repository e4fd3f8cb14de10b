// Remplaçant de l'API Revit (hôte absent de ces machines) : l'hôte qui joue Revit lit ce que les commandes ont laissé.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RevitHost")]

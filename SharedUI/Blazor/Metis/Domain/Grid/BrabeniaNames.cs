// The grid types under their other names: the same classes as Metis*.
global using BrabeniaGridVm = Metis.Domain.Grid.MetisGridVm;
global using BrabeniaColumn = Metis.Domain.Grid.MetisColumn;
global using BrabeniaRowDto = Metis.Domain.Grid.MetisRowDto;

-- The machine group of each car: the top-level group of the model tree (a child of the root 1,
-- MarkGroupConsts) above the group of the car's model name.
CREATE VIEW vwCarMachineGroup
AS
WITH g AS
(
    SELECT Id, Id AS MachineGroup_Id FROM MarkGroupSet WHERE ParentMarkGroup_Id = 1
    UNION ALL
    SELECT mg.Id, g.MachineGroup_Id FROM MarkGroupSet mg INNER JOIN g ON mg.ParentMarkGroup_Id = g.Id
)
SELECT c.Id AS Car_Id, g.MachineGroup_Id
FROM CarSet c
INNER JOIN MarkSet m ON m.Id = c.Mark_Id
INNER JOIN CarNameSet cn ON cn.Id = m.CarName_Id
INNER JOIN g ON g.Id = cn.MarkGroup_Id

/*
 * Imports per-level reward and XP figures from spreadsheet XML into a MapLevelDataList. Load
 * streams the XML and credits each numeric text node to the cell reference of the nearest
 * preceding c element. It groups the values into one ExcelColumnData per sheet column from the
 * third on. Rows 1 and 2 give a column's level id and star number, while rows 7, 12 and 15 upward
 * become cells. After sorting and forward-filling missing level ids, each column rewrites one
 * star's rewards and its level's XP, and a final pass scales XP by level id before saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using System.Text.RegularExpressions;

namespace ZombieRollerz.Utility
{
    /// <summary>
    /// One sheet column: the level and star it belongs to, plus its kept value cells.
    /// </summary>
    [Serializable]
    public class ExcelColumnData
    {
        /// <summary>
        /// -1 means no row-1 number was read for this column; Load later fills it from an earlier
        /// column.
        /// </summary>
        public int lvlId = -1;

        public int starId;

        public int colId;

        /// <summary>
        /// Holds only rows 7, 12 and 15 upward, in the order their text was read.
        /// </summary>
        public List<CellData> cellDatas;

        [Serializable]
        public class CellData
        {
            /// <summary>
            /// Row number taken from the cell reference, so row 1 is the sheet's first row.
            /// </summary>
            public int rowId;

            /// <summary>
            /// The cell's numeric text, rounded to an integer.
            /// </summary>
            public int value;
        }
    }

    public static class EconomyDataReader
    {
        /// <summary>
        /// Changes mapData in place and saves it at the end. FileMode.Open throws if the file is
        /// missing, so nothing is changed in that case.
        /// </summary>
        public static void Load(string path,MapLevelDataList mapData)
        {
            List<ExcelColumnData> datas = new List<ExcelColumnData>();
            // colId and rowId hold the reference of the last c element seen, so text nodes that
            // follow are credited to that cell.
            int colId = 1;
            int rowId = 1;
            int lvlId = 1;

            FileInfo fileInfo = new FileInfo(path);

            Debug.Log("File exists? "+fileInfo.Exists);
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                XmlReader reader = XmlReader.Create(fs);
                reader.MoveToContent();
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.Equals("c"))
                            {
                                // A c element without an r attribute passes null to the helpers,
                                // which throw and end the load.
                                int rId = GetRowIdFromExcelColumnName(reader.GetAttribute("r"));
                                rowId = rId;
                                colId = GetColumnIdFromExcelColumnName(reader.GetAttribute("r")); 
                            }
                            break;
                        // Any text node counts, including text inside the cell's child elements.
                        // Text before the first c element keeps column 1 and is dropped below.
                        case XmlNodeType.Text:
                            ExcelColumnData data = datas.Find(col => col.colId == colId);
                            // Columns 1 and 2 never get an entry, so their text is ignored; later
                            // columns get one on their first text node.
                            if(data == null && colId>2)
                            {
                                data = new ExcelColumnData
                                {
                                    colId = colId,
                                    cellDatas = new List<ExcelColumnData.CellData>()
                                };
                                datas.Add(data);
                            }
                            if (data != null)
                            {
                                var cell = data.cellDatas.Find(cd => cd.rowId == rowId);
                                if (cell == null)
                                {
                                    cell = new ExcelColumnData.CellData
                                    {
                                        rowId = rowId
                                    };
                                }
                                float cellVal = 0;
                                // Invariant culture keeps the decimal point fixed whatever the
                                // machine's locale. Non-numeric text is logged and skipped.
                                if (float.TryParse(reader.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out cellVal))
                                {
                                    // Mathf.RoundToInt sends halves to the even integer, so 2.5
                                    // becomes 2 and 3.5 becomes 4.
                                    int inVal = Mathf.RoundToInt(cellVal);
                                    // Row 1 sets the level id and row 2 the star number. Rows 7
                                    // and 12 (XP) and 15 upward (rewards) are kept as cells, and
                                    // all other rows are dropped.
                                    if (rowId == 1)
                                    {
                                        lvlId = inVal;
                                        data.lvlId = lvlId;
                                    }else if (rowId == 2)
                                    {
                                        data.starId = inVal;
                                    }
                                    else if (rowId >= 15 || rowId == 7 || rowId == 12)
                                    {
                                        cell.value = inVal;
                                        data.cellDatas.Add(cell);
                                    }
                                }
                                else
                                {
                                    Debug.LogErrorFormat("Failed to parse reader value to col data value: col<{0}> row<{1}>", data.colId, cell.rowId);
                                }
                            }
                            break;
                        
                    }
                }

                reader.Close();
                fs.Close();
                fs.Dispose();
            }
            // Entries were added in order of first text. Sorting by column number makes the
            // forward fill below follow sheet order.
            datas.Sort((c1, c2) =>{return c1.colId.CompareTo(c2.colId); });

            // A column without a level id takes the id of the nearest earlier column that has one.
            // For example, C=5 followed by D and E with none gives D=5 and E=5. Columns before any
            // id get 0 and are skipped in the next loop.
            int newLevelId = 0;
            foreach (ExcelColumnData colData in datas)
            {
                if (colData.lvlId == -1)
                {
                    colData.lvlId = newLevelId;
                }
                else
                {
                    newLevelId = colData.lvlId;
                }
            }
           
            for (int i = 0; i < datas.Count; i++)
            {
                ExcelColumnData colData = datas[i];
                int levelId = colData.lvlId;
                // Id 0 comes either from the forward fill or from a literal 0 in row 1.
                if (levelId == 0)
                {
                    Debug.LogError("Pass column data with level id 0.");
                    continue;
                }
                // The first level with this id is used; a missing id is logged and the column
                // skipped.
                LevelPointMetaData levelMetaData = mapData.levelMetaDataList.Find(lvl => lvl.id == levelId);
                if (levelMetaData == null)
                {
                    Debug.LogErrorFormat("Failed to find level with id {0}.",levelId);
                    continue;
                }
                UpdateLevelPointWithColumnData(levelMetaData, colData);
                Debug.LogFormat("Update level {0}.", levelId);
            }
            // Runs over every level, not just those the sheet touched. Below id 200, ids 8–199
            // triple both XP values, ids 4–7 double them, and lower ids are unchanged; for
            // example, normalXp 40 at level 10 becomes 120.
            for (int i = 0; i < mapData.levelMetaDataList.Count; i++)
            {
                LevelPointMetaData levelMetaData = mapData.levelMetaDataList[i];
                StarRatingDynamicParameters dynParam = levelMetaData.starRatingParameters;
                if (levelMetaData.id < 200)
                {
                    if (levelMetaData.id > 7)
                    {
                        dynParam.normalXp = dynParam.normalXp * 3;
                        dynParam.eliteXp = dynParam.eliteXp * 3;
                    }
                    else if(levelMetaData.id > 3)
                    {
                        dynParam.normalXp = dynParam.normalXp * 2;
                        dynParam.eliteXp = dynParam.eliteXp * 2;
                    }
                    // The changed parameters are assigned back, so the scaling holds whether
                    // dynParam is a copy or a reference.
                    levelMetaData.starRatingParameters = dynParam;
                }
            }
            // Saved once, after every column and the XP scaling are applied.
            mapData.Save();
        }

        /// <summary>
        /// The sheet's star number is 1-based and becomes a list index here. A star of 0 (including
        /// an unset row 2) or an index past the rewards list leaves the level unchanged.
        /// </summary>
        private static void UpdateLevelPointWithColumnData(LevelPointMetaData levelMetaData,ExcelColumnData columnData)
        {
            StarRatingDynamicParameters starDynMetaParameters = levelMetaData.starRatingParameters;
            int starId = columnData.starId-1;
            if (starId <= -1)
            {
                return;
            }
            if (starId < starDynMetaParameters.rewards.Count)
            {
                var rewardListData = starDynMetaParameters.rewards[starId];
                // Replaces the star's whole reward list, so rewards the sheet no longer lists are
                // removed.
                rewardListData.rewardList = new List<Reward>();
                for (int i = 0; i < columnData.cellDatas.Count; i++)
                {
                    ExcelColumnData.CellData cell = columnData.cellDatas[i];
                    // XP is per level, not per star. When several star columns share a level, the
                    // last one processed (the rightmost) sets normalXp and eliteXp.
                    if (cell.rowId == 7)
                    {
                        starDynMetaParameters.normalXp = cell.value;
                        continue;
                    }else if (cell.rowId == 12)
                    {
                        starDynMetaParameters.eliteXp = cell.value;
                        continue;
                    }
                    Reward rw = GetRewardFromCellData(columnData.cellDatas[i]);
                    // Cells whose row maps to no reward, or whose amount is not positive, add
                    // nothing.
                    if (rw.myRewardType != ItemType.NONE && rw.amount>0)
                    {
                        rewardListData.rewardList.Add(rw);
                        Debug.LogFormat("Level {0}'s {1} reward is updated: reward type {2}, amount {3}, param 1: {4}, param 2: {5}.",levelMetaData.id,starId, rw.myRewardType, rw.amount,rw.param_1,rw.param_2);
                    }
                }
                starDynMetaParameters.rewards[starId] = rewardListData;
                // Only index 3 (sheet star 4) on levels below 900 rebuilds super rewards. The
                // result is one gem plus the first gold reward from this list, if there is one.
                if (starId == 3 && levelMetaData.id <900 && rewardListData.rewardList != null) //check super rewards
                {
                    starDynMetaParameters.superRewards.Clear();//clear default super rewards
                    starDynMetaParameters.superRewards.Add(new Reward(ItemType.gems,1));
                    int goldIndex = rewardListData.rewardList.FindIndex(r => r.myRewardType == ItemType.gold);
                    if (goldIndex >=0)
                    {
                        starDynMetaParameters.superRewards.Add(rewardListData.rewardList[goldIndex]);
                    }
                }
                // Writes the changed rewards and XP back to the level.
                levelMetaData.starRatingParameters = starDynMetaParameters;
            }
        }

        /// <summary>
        /// Maps a cell's row to a reward type, with the cell value as the amount. Rows 49 and up
        /// are moved down by 34 onto the same table, so row 49 gives gold and row 50 gives gems.
        /// Any row that lands outside 15–46 yields Reward.None.
        /// </summary>
        private static Reward GetRewardFromCellData(ExcelColumnData.CellData cellData)
        {
            int rewardAmount = cellData.value;
            int newRow = 0;
            // Zero or negative amounts give no reward whatever the row.
            if (rewardAmount <= 0)
            {
                return Reward.None;
            }
            newRow = cellData.rowId;
            if (newRow >= 49) //rows from 49 on map back onto the basic reward rows
            {
                newRow -= 34;
            }

            switch (newRow)
            {
                case 15:
                    return new Reward(ItemType.gold, rewardAmount);
                case 16:
                    return new Reward(ItemType.gems, rewardAmount);
                case 17:
                    // Rows 17–32 are powerup stones in four runs of four: satellite, tail, harass,
                    // then vampire. The second parameter goes 1 to 4 within each run.
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.satellite.ToString(), "1");
                case 18:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.satellite.ToString(), "2");
                case 19:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.satellite.ToString(), "3");
                case 20:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.satellite.ToString(), "4");
                case 21:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.tail.ToString(), "1");
                case 22:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.tail.ToString(), "2");
                case 23:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.tail.ToString(), "3");
                case 24:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.tail.ToString(), "4");
                case 25:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.harass.ToString(), "1");
                case 26:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.harass.ToString(), "2");
                case 27:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.harass.ToString(), "3");
                case 28:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.harass.ToString(), "4");
                case 29:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.vampire.ToString(), "1");
                case 30:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.vampire.ToString(), "2");
                case 31:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.vampire.ToString(), "3");
                case 32:
                    return new Reward(ItemType.powerupStone, rewardAmount, PowerUp.Genre.vampire.ToString(), "4");
                case 33:
                    // Rows 33–40 are soul stones, with first parameters 10001 to 10008 in row
                    // order.
                    return new Reward(ItemType.soulStone, rewardAmount, "10001", string.Empty);
                case 34:
                    return new Reward(ItemType.soulStone, rewardAmount, "10002", string.Empty);
                case 35:
                    return new Reward(ItemType.soulStone, rewardAmount, "10003", string.Empty);
                case 36:
                    return new Reward(ItemType.soulStone, rewardAmount, "10004", string.Empty);
                case 37:
                    return new Reward(ItemType.soulStone, rewardAmount, "10005", string.Empty);
                case 38:
                    return new Reward(ItemType.soulStone, rewardAmount, "10006", string.Empty);
                case 39:
                    return new Reward(ItemType.soulStone, rewardAmount, "10007", string.Empty);
                case 40:
                    return new Reward(ItemType.soulStone, rewardAmount, "10008", string.Empty);
                case 41:
                    // Row 41 is vitality. Rows 42–44 are xp potions with parameters 1 to 3, row 45
                    // is weeklyTicket and row 46 is survivalTicket.
                    return new Reward(ItemType.vitality, rewardAmount);
                case 42:
                    return new Reward(ItemType.xpPotion, rewardAmount, "1", string.Empty);
                case 43:
                    return new Reward(ItemType.xpPotion, rewardAmount, "2", string.Empty);
                case 44:
                    return new Reward(ItemType.xpPotion, rewardAmount, "3", string.Empty);
                case 45:
                    return new Reward(ItemType.weeklyTicket, rewardAmount);
                case 46:
                    return new Reward(ItemType.survivalTicket, rewardAmount);
                default:
                    return Reward.None;
            }
        }

        private static int GetRowIdFromExcelColumnName(string columnName)
        {
            // The exception message is passed where ArgumentNullException expects a parameter
            // name.
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentNullException(columnName + " is not valid.");

            // find the numeric part of the column name (this is our row index)
            string nubmericPart = Regex.Match(columnName, @"\d+").Value;
            // With no digits in the reference, the parse fails and 0 is returned, which matches no
            // kept row.
            int rowId = 0;
            int.TryParse(nubmericPart,out rowId);
            return rowId;
        }

        private static int GetColumnIdFromExcelColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentNullException(columnName + " is not valid.");

            // select all trailing non-alphabetic characters of the cell reference
            Regex rx = new Regex("[^a-zA-Z]*$");

            // replacing this regex string with an empty string will leave just 
            //  the column ID in the resulting string. For instance,
            //  AFG14 will become just AFG
            columnName = rx.Replace(columnName, string.Empty);

            // Reads the letters as a base-26 number in which A counts as 1, so Z is 26 and AA is
            // 27.
            int colIndex = 0;

            // for each character in our string of uppercase letters
            for (int cLetter = 0; cLetter < columnName.Length; cLetter++)
            {
                // increment colIndex by the ordinal value of the current character
                //  less 64 to make "A" equal to 1 via the ASCII table.

                colIndex *= 26;
                // Tracing AFG: A gives 1, F gives 1×26+6=32, and G gives 32×26+7=839.
                colIndex += (columnName[cLetter] - 64);
            }

            // return the calculated value
            return colIndex;
        }
    }
}

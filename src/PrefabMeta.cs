/*
 * Attaches a serializable name-and-genre record to a game object. Two records compare equal when
 * both their name and genre match. The genre-only constructor leaves the name as an empty string.
 */
using UnityEngine;

// Using "Meta" instead of "PrefabConfig" because Prefab might not the exactly term
public class PrefabMeta : MonoBehaviour
{
    public Data m_Data;

    [System.Serializable]
    public class Data
    {
        public string name = string.Empty;
        public PrefabsGenre genre;

        public Data() { }

        public Data(string _name, PrefabsGenre _genre)
        {
            this.name = _name;
            this.genre = _genre;
        }

        public Data(PrefabsGenre _genre)
        {
            this.genre = _genre;
        }

        #region Override

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            Data testClass = (Data)obj;
            // Compares by value, so separately created records with the same name and genre count
            // as equal.
            return this.name == testClass.name && this.genre == testClass.genre;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();  //not important
        }

        #endregion Override
    }
}

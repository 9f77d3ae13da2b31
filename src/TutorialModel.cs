/*
 * Holds one tutorial entry's key, name and three text lines.
 */
using UnityEngine;

public class TutorialModel: BaseModel<TutorialModel>
{
	public int id;
    public string key;
    public string name;
    public string line_1;
    public string line_2;
    public string line_3;
}

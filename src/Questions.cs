/*
 * Serializable data for a versioned question set; each question holds its options and the number
 * of its correct option.
 */
using System.Collections.Generic;

[System.Serializable]
public class QuestionList
{
    public string Version;
    public List<Question> Questions = new List<Question>();
}

[System.Serializable]
public class Question
{
    public int QuestionId;
    public string QuestionText;
    public int CorrectOption;
    public List<Option> Options = new List<Option>();
}

[System.Serializable]
public class Option
{
    public int OptionId;
    public string OptionText;
}

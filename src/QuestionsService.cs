/*
 * Loads the Questions JSON resource into a static list; ReadData must run before GetRandomQuestion
 * picks an entry at random.
 */
using UnityEngine;

public static class QuestionsService
{
    private static QuestionList questionList;

    public static void ReadData()
    {
        questionList = JsonUtility.FromJson<QuestionList>(Resources.Load<TextAsset>("Questions").text);
    }

    public static Question GetRandomQuestion()
    {
        return questionList.Questions[Random.Range(0, questionList.Questions.Count)];
    }
}

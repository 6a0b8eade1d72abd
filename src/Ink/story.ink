// The intro and the story characters of a day at the bank counter.

=== intro ===
Monday morning. The bank opens at nine.
You take your seat behind the counter, next to a pile of forms.
Check each client's age and credit history before you decide.
Mistakes are noticed. Too many, and you are out.
-> END

=== grandma_event ===
An old lady puts a jar of coins on the counter.
"Dear, I want to put my savings somewhere safe."
* [Count the coins with her]
    You count them together. It takes a while.
    "Thank you, dear. Nobody has time for me any more." # secretary:secretary_grandma
* [Send her to the machine]
    She looks at the machine for a long time and leaves.
- The queue moves on.
-> END

=== student_event ===
A student in a wet jacket asks about the cheapest account.
"I only need somewhere for my grant to land."
* [Explain the fees]
    He writes everything down on his hand.
* [Give him a leaflet]
    He folds the leaflet into a paper plane.
- He waves on his way out.
-> END

=== secretary_grandma ===
The secretary stops by your desk.
"I saw you with the lady and her coins. That was kind."
"Just don't let the queue grow too long."
-> END

import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('AI chat: each question sent from the chat view gets its own answer naming matching items, and Send is back after each', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    // The chat opens from the assistant's command in the sidebar.
    await page.locator('.tss-sidebar-command:has(.chat-profile-on-sidebar)').click();
    const box = page.getByPlaceholder('Type your message here');
    const send = page.locator('.chat-box-container button:has(.fi-rr-note-sticky)');
    const stop = page.locator('.chat-box-container button:has(.fi-rr-stop)');
    // Enter sends only while Send is enabled; once the answer is in, Send stays in place of Stop.
    const ask = async (question, answered) => {
      await box.fill(question);
      await box.press('Enter');
      await page.getByText(answered).first().waitFor({ timeout: 30000 });
      await page.waitForTimeout(1000);
      assert.ok(await send.isVisible(), `Send is shown after the answer to "${question}"`);
      assert.ok(!(await stop.isVisible()), `Stop is hidden after the answer to "${question}"`);
    };
    // The assistant picked for a new chat is the one it is chatting with once it has messages.
    const assistant = page.locator('.chat-box-assistant-dropdown:visible');
    await assistant.click();
    await page.getByText('Writing assistant', { exact: true }).last().click();
    await ask('Who is Jane Doe?', 'mention "Jane", "Doe"');
    assert.match(await assistant.innerText(), /Chatting with\s+Writing assistant/);
    // An empty message sends nothing.
    const bubbles = await page.locator('.chat-bubble').count();
    await box.fill('   ');
    await box.press('Enter');
    await page.waitForTimeout(500);
    assert.equal(await page.locator('.chat-bubble').count(), bubbles);
    await ask('Tell me about the parser', 'mention "parser"');
    await ask('Is the Northwind contract signed?', 'mention "Northwind", "contract", "signed"');
    const answers = await page.locator('.chat-bubble-assistant').allInnerTexts();
    assert.equal(answers.length, 3);
    assert.match(answers[0], /Jane Doe/);
    assert.doesNotMatch(answers[0], /parser\.py/);
    assert.match(answers[1], /parser\.py/);
    // An item named under an answer opens beside the chat, which stays.
    await page.locator('.chat-bubble-assistant').first().locator('.as-labels a', { hasText: 'Jane Doe' }).click();
    await page.getByText('Jane Doe - Kick-off meeting').first().waitFor({ timeout: 30000 });
    assert.equal(await page.evaluate(() => location.hash), '#/chat-ai');
    assert.equal(await page.locator('.chat-bubble-assistant').count(), 3);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

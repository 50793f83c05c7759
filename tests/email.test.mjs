import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

const senderTask = 'T4skAtl4sM41l00000001a';
const jane = 'C0ntJ4n3D0e00000000001';
const raj = 'C0ntR4jP4t3l000000001a';

test('email: a mail to two contacts lists each once, is sent from the account and found by search; a contact dragged To › CC › BCC and right-clicked there is in no field', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.evaluate(a => { location.hash = `#/send-email?taskUID=${a.senderTask}&action=Compose&to=${a.jane}|${a.raj}`; }, { senderTask, jane, raj });
    const composer = page.locator('.tss-modal', { hasText: 'Subject' });
    await composer.getByText('Atlas mail').waitFor({ timeout: 30000 });
    await composer.locator('.contacts-picker-contact', { hasText: 'Raj Patel' }).waitFor();
    await page.waitForTimeout(1000);
    assert.equal(await composer.locator('.contacts-picker-contact', { hasText: 'Jane Doe' }).count(), 1);
    assert.equal(await composer.locator('.contacts-picker-contact', { hasText: 'Raj Patel' }).count(), 1);
    // Jane dragged To › CC › BCC and right-clicked there is in no field; added to To again, the sent mail lists her once
    // (a drag used to leave her in CC too, unseen as her chip shows in one field only).
    await composer.locator('button:has(.fi-rr-arrows)').click();
    const pickers = composer.locator('.embedded-contact-picker');
    const janeIn = i => pickers.nth(i).locator('.contacts-picker-contact', { hasText: 'Jane Doe' });
    await janeIn(0).dragTo(pickers.nth(1));
    await janeIn(1).dragTo(pickers.nth(2));
    assert.deepEqual([await janeIn(0).count(), await janeIn(1).count(), await janeIn(2).count()], [0, 0, 1]);
    await janeIn(2).click({ button: 'right' });
    assert.equal(await composer.locator('.contacts-picker-contact', { hasText: 'Jane Doe' }).count(), 0);
    await pickers.nth(0).locator('input').pressSequentially('Jane');
    await page.locator('.rendered-search-result', { hasText: 'Jane Doe' }).first().waitFor({ timeout: 20000 });
    await page.keyboard.press('Enter');
    await janeIn(0).waitFor({ timeout: 20000 });

    await composer.locator('.email-subject input, input.email-subject').first().fill('Contract dates for Northwind');
    await composer.getByText('Send', { exact: true }).click();
    await composer.waitFor({ state: 'detached', timeout: 15000 });

    // The sent mail is found by search; its preview shows each recipient once.
    await page.evaluate(() => { location.hash = '#/'; });
    const box = page.locator('input[placeholder="Type a filter or search..."]').first();
    await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1, null, { timeout: 30000 });
    await box.fill('Contract dates');
    await box.press('Enter');
    const hit = page.locator('.rendered-search-result-title', { hasText: 'Contract dates for Northwind' });
    await hit.first().waitFor({ timeout: 30000 });
    await hit.first().click();
    const preview = page.locator('.tss-modal', { hasText: 'To:' });
    await preview.getByText('Raj Patel').first().waitFor({ timeout: 30000 });
    assert.equal(await preview.getByText('Jane Doe', { exact: true }).count(), 1);
    assert.equal(await preview.getByText('Raj Patel', { exact: true }).count(), 1);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('email: Reply opens the composer with the quoted mail; Move and Archive put the mail in another folder of its account', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.evaluate(() => { location.hash = '#/node/F1l3M33t1ngEml0000001a'; });
    await page.getByText('Reply', { exact: true }).first().click({ timeout: 30000 });
    const composer = page.locator('.tss-modal', { hasText: 'Subject' });
    await composer.getByText('Atlas mail').waitFor({ timeout: 30000 });
    await composer.locator('.contacts-picker-contact', { hasText: 'Jane Doe' }).waitFor();
    const subject = composer.locator('.email-subject input, input.email-subject').first();
    await page.waitForFunction(() => document.querySelector('.email-subject input, input.email-subject')?.value === 'RE: Kick-off meeting', null, { timeout: 15000 });
    // The original message is added below by "Show original message".
    await composer.locator('button:has(.fi-rr-menu-dots)').first().click();
    const body = composer.frameLocator('iframe').first().locator('body');
    await body.getByText('Looking forward to the kick-off on Thursday.', { exact: false }).waitFor({ timeout: 15000 });
    assert.match(await body.innerText(), /Jane Doe <jane@northwind\.example> wrote:/);
    // "Draft with AI", Positive: the draft fills the editor.
    await composer.locator('button:has(.Nerd)').click();
    await body.getByText("I agree with it, let's go ahead.").waitFor({ timeout: 15000 });
    assert.equal(await subject.inputValue(), 'RE: Kick-off meeting');
    await page.keyboard.press('Escape');
    await composer.waitFor({ state: 'detached', timeout: 15000 });
    // Forward carries the mail's attachment; the composer stays within the window.
    await page.getByText('Forward', { exact: true }).first().click();
    await composer.getByText('quarterly-report.pdf').waitFor({ timeout: 30000 });
    const { x, width } = await composer.boundingBox();
    assert.ok(x + width <= page.viewportSize().width, 'the composer fits the window');
    await page.keyboard.press('Escape');
    await composer.waitFor({ state: 'detached', timeout: 15000 });

    // Move... on the search hit offers the account's other folders.
    await page.evaluate(() => { location.hash = '#/'; });
    await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1, null, { timeout: 30000 });
    const box = page.locator('input[placeholder="Type a filter or search..."]').first();
    await box.fill('Kick-off meeting');
    await box.press('Enter');
    const hit = page.locator('.rendered-search-result-title', { hasText: 'Kick-off meeting' }).first();
    await hit.click({ button: 'right', timeout: 30000 });
    await page.getByText('Move...', { exact: true }).last().click();
    await page.getByText('Northwind', { exact: true }).last().click();
    await page.waitForTimeout(1000);
    await page.evaluate(() => { location.hash = '#/node/M41lN0rthw1ndF0ld3r01a'; });
    const shown = page.locator('.app-content.is-shown');
    // The folder's own page (its path ends in its name), not the page before it.
    const folder = name => shown.filter({ hasText: new RegExp(`›\\s*${name}`, 'i') });
    await folder('Northwind').getByText('Kick-off meeting', { exact: false }).first().waitFor({ timeout: 30000 });

    // Archive from the mail's own view moves it to the account's Archive folder.
    await page.evaluate(() => { location.hash = '#/node/F1l3M33t1ngEml0000001a'; });
    await shown.locator('button:has(.fi-rr-archive)').first().click({ timeout: 30000 });
    await page.waitForTimeout(1000);
    await page.evaluate(() => { location.hash = '#/node/M41lArch1v3F0ld3r0001a'; });
    await folder('Archive').getByText('Kick-off meeting', { exact: false }).first().waitFor({ timeout: 30000 });
    await page.evaluate(() => { location.hash = '#/node/M41lN0rthw1ndF0ld3r01a'; });
    await folder('Northwind').getByText('0 results', { exact: false }).first().waitFor({ timeout: 30000 });
    // The Inbox lists only the mail still in the inboxes.
    await page.getByText('Mail', { exact: true }).first().click();
    await shown.getByText('Contract dates').first().waitFor({ timeout: 30000 });
    assert.equal(await shown.getByText('Kick-off meeting', { exact: false }).count(), 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('email: a mail with a forward shows its thread in its view and preview and is forwarded again from there; the sent forward has the attachment; a mail of the Outlook archive is forwarded from the sender account into Sent Items', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    const shown = page.locator('.app-content.is-shown');
    const composer = page.locator('.tss-modal', { hasText: 'Subject' });
    const forwardTo = async (name, subject) => {
      await shown.getByText('Forward', { exact: true }).first().click({ timeout: 30000 });
      await composer.getByText('Atlas mail').waitFor({ timeout: 30000 });
      await page.waitForFunction(s => document.querySelector('.email-subject input, input.email-subject')?.value === s, subject, { timeout: 15000 });
      await composer.locator('.embedded-contact-picker input').first().pressSequentially(name.split(' ')[0]);
      await page.locator('.rendered-search-result', { hasText: name }).first().waitFor({ timeout: 20000 });
      await page.keyboard.press('Enter');
      await composer.locator('.contacts-picker-contact', { hasText: name }).waitFor({ timeout: 20000 });
    };
    await page.evaluate(() => { location.hash = '#/node/F1l3M33t1ngEml0000001a'; });
    await forwardTo('Raj Patel', 'FW: Kick-off meeting');
    await composer.getByText('quarterly-report.pdf').waitFor();
    await composer.getByText('Send', { exact: true }).click();
    await composer.waitFor({ state: 'detached', timeout: 15000 });

    // The mail now shares its subject with the forward: its view draws the thread (it used to end the runtime), also on a
    // new load, and it is forwarded again from there.
    await page.reload();
    await shown.getByText('Email Thread').first().waitFor({ timeout: 60000 });
    await shown.locator('.email-in-thread', { hasText: 'FW: Kick-off meeting' }).waitFor({ timeout: 30000 });
    await shown.getByText('Forward', { exact: true }).first().click();
    await composer.getByText('quarterly-report.pdf').waitFor({ timeout: 30000 });
    await page.keyboard.press('Escape');
    await composer.waitFor({ state: 'detached', timeout: 15000 });

    // The sent forward's preview lists the attachment, beside the thread.
    await page.evaluate(() => { location.hash = '#/node/M41lS3ntF0ld3r0000001a'; });
    await shown.getByText('FW: Kick-off meeting').first().click({ timeout: 30000 });
    const preview = page.locator('.tss-modal', { hasText: 'From:' });
    await preview.locator('.email-in-thread', { hasText: /^Kick-off meeting/ }).waitFor({ timeout: 30000 });
    await preview.getByText('Attachments:').waitFor({ timeout: 30000 });
    await preview.getByText('quarterly-report.pdf').waitFor();
    await page.keyboard.press('Escape');

    // A mail of the Outlook archive (an account that doesn't send) is forwarded from Atlas mail, and lands in its Sent Items.
    await page.evaluate(() => { location.hash = '#/node/F1l3C0ntr4ctD4t3sEml1a'; });
    await forwardTo('Jane Doe', 'FW: Contract dates');
    await composer.getByText('Send', { exact: true }).click();
    await composer.waitFor({ state: 'detached', timeout: 15000 });
    await page.evaluate(() => { location.hash = '#/node/M41lS3ntF0ld3r0000001a'; });
    await shown.getByText('FW: Contract dates').first().waitFor({ timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

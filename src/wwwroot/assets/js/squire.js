// The note and email editor frames load this: the Squire editor from its npm package (squire-rte), made on the frame's body as window.editor.
document.write('<script src="./node_modules/squire-rte/build/squire.js"><\/script><script>window.editor = new Squire(document.body);<\/script>');
